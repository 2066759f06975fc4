/*
 * Defines two small enums: an add-or-subtract operator choice and a relative-or-absolute cell type
 * flag.
 */
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLib.jsdr
{
    /// <summary>
    /// 加减运算符
    /// </summary>
    public enum Operators
    {
        Add,
        Sub
    }

    /// <summary>
    /// 类型是否为相对和绝对
    /// </summary>
    public enum  JS_CellType
    {
        Relative,
      
        Absolute

    }
}
