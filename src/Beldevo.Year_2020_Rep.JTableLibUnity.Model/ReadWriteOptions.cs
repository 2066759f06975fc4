
namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 单元格读写选项
    /// </summary>
    public enum ReadWriteOptions
    {
        /// <summary>
        /// 隐藏
        /// </summary>
        Hide = 0,
        /// <summary>
        /// 只读
        /// </summary>
        Read = 1,
        /// <summary>
        /// 只读公式
        /// </summary>
        ReadFormula = 2,
        /// <summary>
        /// 读写
        /// </summary>
        Write = 3,
        无法获取 = Hide,
        只读 = Read
    }
}
