namespace Beldevo.Year_2020_Rep.Model.Enums
{
    /// <summary>
    /// 数据库选项
    /// </summary>
    public enum DataBaseOptions
    {
        /// <summary>
        /// 单机版 SQLite 数据库
        /// </summary>
        SQLiteDB,
        /// <summary>
        /// 网络版
        /// </summary>
        OutPublishWeb,
        /// <summary>
        /// 只读
        /// </summary>
        ReadOnly
    }

    /// <summary>
    /// 账套类型
    /// </summary>
    public enum AccountTypeOptions
    {
        会计 = 0,
        行政 = 1
    }
}
