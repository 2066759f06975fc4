using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// 使用单例 (UserContext、ConnectionManager、JTableContext ...) 的测试依次运行
    /// </summary>
    [CollectionDefinition("Singletons", DisableParallelization = true)]
    public class SingletonsCollection
    {
    }
}
