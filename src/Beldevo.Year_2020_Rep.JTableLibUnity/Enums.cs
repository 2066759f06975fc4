namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 报表
    /// </summary>
    public enum Reporters
    {
        None,
        区县表1,
        市级表1,
        /// <summary>
        /// 非同级拆分
        /// </summary>
        gjcf
    }

    /// <summary>
    /// 拆分模式
    /// </summary>
    public enum Mode
    {
        MultiCFMode = 0,
        CurrentCFMode = 1,
        FullCFMode = 2
    }
}
