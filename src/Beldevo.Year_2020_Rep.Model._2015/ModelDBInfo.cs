/*
 * Names this year's and last year's tables together with their column arrays, for comparing the
 * two. Each property only wraps its field, with no checks.
 */
namespace Beldevo.Year_2020_Rep.Model._2015
{
    /// <summary>
    /// 基本表间(本年与上年)对比的表信息
    /// </summary>
    public class ModelDBInfo
    {
        /// <summary>
        /// 本年表名
        /// </summary>
        private string _currentTable;
        public string currentTable
        {
            get { return _currentTable; }
            set { _currentTable = value; }
        }

        /// <summary>
        /// 上年表名
        /// </summary>
        private string _lastTable;
        public string lastTable
        {
            get { return _lastTable; }
            set { _lastTable = value; }
        }

        /// <summary>
        /// 本年对比列
        /// </summary>
        private string[] _currentColumns;
        /// <summary>
        /// The array is stored by reference, so later changes to the caller's array show through
        /// this property.
        /// </summary>
        public string[] currentColumns
        {
            get { return _currentColumns; }
            set { _currentColumns = value; }
        }

        /// <summary>
        /// 上年对比列
        /// </summary>
        private string[] _lastColumns;
        public string[] lastColumns
        {
            get { return _lastColumns; }
            set { _lastColumns = value; }
        }
    }
}
