/*
 * Describes how one table's template maps to data: its sign and name, template path, the column
 * holding the unit count, frozen and hidden row and column ranges, a separate list of hidden rows
 * and the cell-to-column items. The two lists start empty and the layout fields have fixed
 * defaults, so a new mapping is usable before any value is assigned.
 */
using System;
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 表映射
    /// </summary>
    public class ModelJTableMapping
    {
        /// <summary>
        /// 表标识
        /// </summary>
        private string _Sign;
        public string Sign
        {
            get { return _Sign; }
            set { _Sign = value; }
        }

        /// <summary>
        /// 表名称
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 模板文件 (相对报表配置目录)
        /// </summary>
        private string _TemplatePath;
        public string TemplatePath
        {
            get { return _TemplatePath; }
            set { _TemplatePath = value; }
        }

        /// <summary>
        /// 机构数所在的数据列
        /// </summary>
        private string _JGSCell;
        public string JGSCell
        {
            get { return _JGSCell; }
            set { _JGSCell = value; }
        }

        /// <summary>
        /// Defaults to 0, unlike the other layout counts and indexes, which start at -1.
        /// </summary>
        private int _FrozenRowBeginIndex;
        public int FrozenRowBeginIndex
        {
            get { return _FrozenRowBeginIndex; }
            set { _FrozenRowBeginIndex = value; }
        }

        /// <summary>
        /// Starts at -1, so a value that was never assigned can be told apart from an explicit 0.
        /// </summary>
        private int _FrozenRowCount = -1;
        public int FrozenRowCount
        {
            get { return _FrozenRowCount; }
            set { _FrozenRowCount = value; }
        }

        private int _FrozenColumnCount = -1;
        public int FrozenColumnCount
        {
            get { return _FrozenColumnCount; }
            set { _FrozenColumnCount = value; }
        }

        /// <summary>
        /// The begin and end indexes both start at -1 and are stored as given; their order is not
        /// enforced here.
        /// </summary>
        private int _HiddenColumnBeginIndex = -1;
        public int HiddenColumnBeginIndex
        {
            get { return _HiddenColumnBeginIndex; }
            set { _HiddenColumnBeginIndex = value; }
        }

        private int _HiddenColumnEndIndex = -1;
        public int HiddenColumnEndIndex
        {
            get { return _HiddenColumnEndIndex; }
            set { _HiddenColumnEndIndex = value; }
        }

        private int _HiddenRowBeginIndex = -1;
        public int HiddenRowBeginIndex
        {
            get { return _HiddenRowBeginIndex; }
            set { _HiddenRowBeginIndex = value; }
        }

        private int _HiddenRowEndIndex = -1;
        public int HiddenRowEndIndex
        {
            get { return _HiddenRowEndIndex; }
            set { _HiddenRowEndIndex = value; }
        }

        /// <summary>
        /// 隐藏行
        /// </summary>
        private List<int> _HiddenRows = new List<int>();
        /// <summary>
        /// Kept apart from the HiddenRowBeginIndex/HiddenRowEndIndex pair, and starts as an empty
        /// list rather than null.
        /// </summary>
        public List<int> HiddenRows
        {
            get { return _HiddenRows; }
            set { _HiddenRows = value; }
        }

        /// <summary>
        /// 映射项
        /// </summary>
        private List<ModelJTableMappingItem> _Items = new List<ModelJTableMappingItem>();
        /// <summary>
        /// Starts empty, so items can be added straight away.
        /// </summary>
        public List<ModelJTableMappingItem> Items
        {
            get { return _Items; }
            set { _Items = value; }
        }

        public override string ToString()
        {
            // For example, Sign j1_1 with an empty Name gives j1_1; with a Name set, the Name
            // follows after a space.
            return string.IsNullOrEmpty(Name) ? Sign : Sign + " " + Name;
        }
    }
}
