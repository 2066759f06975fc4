using System;
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 中小学拆分(多学段学校拆成各学段)的学校类别
    /// </summary>
    public static class JTableZXXCFHelper
    {
        /// <summary>
        /// 需要拆分的学校类别: 412 完全中学, 414 九年一贯制学校, 415 十二年一贯制学校
        /// </summary>
        public static readonly List<short> xxlbdmNeedCF = new List<short>() { 412, 414, 415 };

        /// <summary>
        /// 学校类别 → 各学段拆分学校类别 {小学, 初中, 高中}, 0 表示没有该学段 (小学 61, 初中 413, 高中 411)
        /// </summary>
        public static readonly Dictionary<int, int[]> xxlbdmcf = new Dictionary<int, int[]>()
        {
            { 412, new int[] { 0, 413, 411 } },
            { 414, new int[] { 61, 413, 0 } },
            { 415, new int[] { 61, 413, 411 } }
        };
    }
}
