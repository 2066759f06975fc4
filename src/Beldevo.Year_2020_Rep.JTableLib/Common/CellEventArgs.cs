using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

using System;




using System.Windows;

using System.Windows.Controls;



namespace Beldevo.Year_2020_Rep.JTableLib.Common

{
    /// <summary>

    /// JTable 单元格双击事件的得到参数

    /// </summary>

    public class CellEventArgs : EventArgs

    {

        /// <summary>

        /// 引发双击事件的对象

        /// </summary>

        public object OriginalSource { get; set; }

        /// <summary>

        /// 双击的单元格所在表格的设置

        /// </summary>

        public JTableSettingItem Setting { get; set; }

        /// <summary>

        /// 双击的单元格的映射规则

        /// </summary>

        public ModelJTableMappingItem Item { get; set; }

        /// <summary>

        /// 单元格的在该表格中的列

        /// </summary>

        public int Column;

        /// <summary>

        /// 单元格的在该表格中的行

        /// </summary>

        public int Row;



        /// <summary>
        /// Cell value, typed as object, so handlers must cast it. Unlike this property, Column and
        /// Row above are plain fields, so WPF bindings cannot target them.
        /// </summary>
        public object Value { get; set; }

    }

}
