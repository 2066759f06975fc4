/*
 * Event data for a table validation result. It holds the pass or fail flag, a whole JTableSetting
 * rather than a single setting item, and a data state from the Model namespace.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

using System;






namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// JTable 数据校验结果参数

    /// </summary>

    public class VaildInfoEventArgs : EventArgs

    {

        /// <summary>
        /// VaildResult stays false until the sender sets it.
        /// </summary>
        private bool _VaildResult;

        public bool VaildResult

        {

            get { return _VaildResult; }

            set { _VaildResult = value; }

        }

        private Beldevo.Year_2020_Rep.JTableLibUnity.Model.JTableSetting _Setting;

        public Beldevo.Year_2020_Rep.JTableLibUnity.Model.JTableSetting Setting

        {

            get { return _Setting; }

            set { _Setting = value; }

        }

        private Beldevo.Year_2020_Rep.Model.ModelJTableDataState _DataState;

        public Beldevo.Year_2020_Rep.Model.ModelJTableDataState DataState

        {

            get { return _DataState; }

            set { _DataState = value; }

        }

    }

}
