/*
 * Event data that carries one table setting item in Setting, returned exactly as it was stored,
 * with no checks or defaults.
 */
using System;




using Beldevo.Year_2020_Rep.JTableLibUnity.Model;



namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// 国家资产负债表项目得到的参数

    /// </summary>

    public class GJCFEventArgs : EventArgs

    {

        private JTableSettingItem _Setting;

        public JTableSettingItem Setting

        {

            get { return _Setting; }

            set { _Setting = value; }

        }

    }

}
