using System;
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// 与上年数据对比, 由宿主程序通过 JTableView.JTableDataComparer 提供 (库中的实现为 JTableLastYearComparer)
    /// </summary>
    public interface IJTableDataComparable
    {
        /// <summary>
        /// 是否已选择上年账套 (网络版为上年数据文件)
        /// </summary>
        bool isHavedSetting();

        /// <summary>
        /// 当前的对比设置
        /// </summary>
        ModelComparedSetting GetModelComparedSetting();

        /// <summary>
        /// 读取单位在这些表中的上年数据
        /// </summary>
        void Load(JTableSetting setting, string[] tables);

        /// <summary>
        /// 为一列的对比数据填入上年值 (StrLastYearValue)
        /// </summary>
        void CompareColumn(List<ModelJTableCompareData> list, JTableSettingItem setting, ModelJTableMappingItem item, object value, CellEventArgs e);

        /// <summary>
        /// 本年比上年的增减 (%) 文字
        /// </summary>
        string ComparLastAndCurrent(string last, string current);
    }
}
