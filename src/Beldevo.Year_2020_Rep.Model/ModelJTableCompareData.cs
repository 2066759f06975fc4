/*
 * One comparison between this year and last year for a single cell: its row and column, the column
 * names in both years, an explanatory text, this year's value as a number and last year's value as
 * text. Every property is a plain wrapper.
 */
namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 与上年对比的数据
    /// </summary>
    public class ModelJTableCompareData
    {
        /// <summary>
        /// 行
        /// </summary>
        private int _Row;
        /// <summary>
        /// Row and Column are ints, so an entry that never has them set reads as 0, 0.
        /// </summary>
        public int Row
        {
            get { return _Row; }
            set { _Row = value; }
        }

        /// <summary>
        /// 列
        /// </summary>
        private int _Column;
        public int Column
        {
            get { return _Column; }
            set { _Column = value; }
        }

        /// <summary>
        /// 本年数据列
        /// </summary>
        private string _ColumnName;
        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        /// <summary>
        /// 上年数据列
        /// </summary>
        private string _LastColumnName;
        public string LastColumnName
        {
            get { return _LastColumnName; }
            set { _LastColumnName = value; }
        }

        /// <summary>
        /// 说明文字
        /// </summary>
        private string _TextValue;
        public string TextValue
        {
            get { return _TextValue; }
            set { _TextValue = value; }
        }

        /// <summary>
        /// 本年值
        /// </summary>
        private double _CurrentYearValue;
        /// <summary>
        /// A double, so it reads as 0 when never set, which looks the same as a real zero.
        /// </summary>
        public double CurrentYearValue
        {
            get { return _CurrentYearValue; }
            set { _CurrentYearValue = value; }
        }

        /// <summary>
        /// 上年值
        /// </summary>
        private string _StrLastYearValue;
        /// <summary>
        /// Kept as text, unlike CurrentYearValue, so it can be null when never set. Callers must
        /// parse it before doing any arithmetic.
        /// </summary>
        public string StrLastYearValue
        {
            get { return _StrLastYearValue; }
            set { _StrLastYearValue = value; }
        }
    }
}
