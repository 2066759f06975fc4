/*
 * Holds where last year's data comes from, as an account set name and a data package file path.
 * The properties do no checks and do not interpret the marker value.
 */
namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 与上年数据对比的设置
    /// </summary>
    public class ModelComparedSetting
    {
        /// <summary>
        /// 上年账套 ("无上年账套" 表示没有)
        /// </summary>
        private string _LastDataBase;
        public string LastDataBase
        {
            get { return _LastDataBase; }
            set { _LastDataBase = value; }
        }

        /// <summary>
        /// 上年数据包文件
        /// </summary>
        private string _LastDataFile;
        public string LastDataFile
        {
            get { return _LastDataFile; }
            set { _LastDataFile = value; }
        }
    }
}
