namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 中小学拆分方式
    /// </summary>
    public enum ZXXCFMODEEnum
    {
        /// <summary>
        /// 不拆分
        /// </summary>
        NOT = 0,
        /// <summary>
        /// 按比例自动拆分
        /// </summary>
        XX = 1,
        /// <summary>
        /// 手工拆分
        /// </summary>
        ZXX = 2
    }

    /// <summary>
    /// 数据状态
    /// </summary>
    public enum FileState
    {
        /// <summary>
        /// 暂存
        /// </summary>
        Mid = 1,
        /// <summary>
        /// 校验通过
        /// </summary>
        Valid = 2
    }
}
