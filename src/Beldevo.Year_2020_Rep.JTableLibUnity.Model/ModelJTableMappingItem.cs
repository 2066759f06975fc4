/*
 * Links one template cell to a data column. It holds the cell's sign and title, the column name,
 * the read/write option, whether the cell is numeric, a conversion rate and the cell's position in
 * both the source layout and Excel. Each position is kept as an int pair and as text in separate
 * fields, and the class does not derive either form from the other.
 */
using System;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 映射项: 单元格与数据列的对应
    /// </summary>
    public class ModelJTableMappingItem
    {
        /// <summary>
        /// 标识
        /// </summary>
        private string _Sign;
        public string Sign
        {
            get { return _Sign; }
            set { _Sign = value; }
        }

        /// <summary>
        /// 标题
        /// </summary>
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        /// <summary>
        /// 数据列名
        /// </summary>
        private string _DataColumnName;
        public string DataColumnName
        {
            get { return _DataColumnName; }
            set { _DataColumnName = value; }
        }

        /// <summary>
        /// 读写选项
        /// </summary>
        private ReadWriteOptions _DataOption;
        public ReadWriteOptions DataOption
        {
            get { return _DataOption; }
            set { _DataOption = value; }
        }

        /// <summary>
        /// 是否数值单元格
        /// </summary>
        private bool _IsDataCell;
        public bool IsDataCell
        {
            get { return _IsDataCell; }
            set { _IsDataCell = value; }
        }

        /// <summary>
        /// 换算倍率 (小于等于0不换算)
        /// </summary>
        private int _Rate;
        /// <summary>
        /// Zero and negative values both mean no conversion; for example, 100 is a real rate, while
        /// 0 and -1 are treated alike.
        /// </summary>
        public int Rate
        {
            get { return _Rate; }
            set { _Rate = value; }
        }

        /// <summary>
        /// 原表位置 {行, 列}
        /// </summary>
        private int[] _OrgPosition;
        /// <summary>
        /// A pair of row then column. The setter stores the caller's array itself, so later changes
        /// to that array show up here.
        /// </summary>
        public int[] OrgPosition
        {
            get { return _OrgPosition; }
            set { _OrgPosition = value; }
        }

        /// <summary>
        /// 原表位置文本
        /// </summary>
        private string _OrgPos;
        public string OrgPos
        {
            get { return _OrgPos; }
            set { _OrgPos = value; }
        }

        /// <summary>
        /// Excel 位置 {行, 列}, 从0开始
        /// </summary>
        private int[] _ExcelPosition;
        /// <summary>
        /// Zero-based row then column, so {0, 0} is the top-left cell A1.
        /// </summary>
        public int[] ExcelPosition
        {
            get { return _ExcelPosition; }
            set { _ExcelPosition = value; }
        }

        /// <summary>
        /// Excel 位置文本
        /// </summary>
        private string _ExcelPos;
        public string ExcelPos
        {
            get { return _ExcelPos; }
            set { _ExcelPos = value; }
        }

        public override string ToString()
        {
            // Returns the title as it is, which is null while no title has been set.
            return Title;
        }
    }
}
