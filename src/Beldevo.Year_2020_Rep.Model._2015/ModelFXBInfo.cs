/*
 * Holds one analysis table's name and its number. Both properties are plain wrappers with no
 * checks.
 */
namespace Beldevo.Year_2020_Rep.Model._2015
{
    /// <summary>
    /// 分析表信息
    /// </summary>
    public class ModelFXBInfo
    {
        /// <summary>
        /// 分析表表名
        /// </summary>
        private string _TableName;
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }

        /// <summary>
        /// 分析表编号(名称)
        /// </summary>
        private string _FXBBH;
        /// <summary>
        /// Kept apart from TableName, so the number can differ from the stored table name.
        /// </summary>
        public string FXBBH
        {
            get { return _FXBBH; }
            set { _FXBBH = value; }
        }
    }
}
