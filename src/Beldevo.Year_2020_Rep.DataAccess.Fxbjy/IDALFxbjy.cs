using System;

namespace Beldevo.Year_2020_Rep.DataAccess.Fxbjy
{
    /// <summary>
    /// 分析表建议数据访问
    /// </summary>
    public interface IDALFxbjy
    {
        /// <summary>
        /// 上一年度是否有分析表数据
        /// </summary>
        bool lastYearHasData(int currentYear);
    }
}
