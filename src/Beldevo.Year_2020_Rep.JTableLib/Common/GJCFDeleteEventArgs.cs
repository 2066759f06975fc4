/*
 * Event data that carries one table setting item in Item. The class only stores the value and adds
 * no logic.
 */
using System;




using Beldevo.Year_2020_Rep.JTableLibUnity.Model;



namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// 国家资产负债表项目得到的参数

    /// </summary>

    public class GJCFDeleteEventArgs : EventArgs

    {

        private JTableSettingItem _Item;

        public JTableSettingItem Item

        {

            get { return _Item; }

            set { _Item = value; }

        }

    }

}
