using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.JTableLibCollection
{
    /// <summary>
    /// 单位基表集合: 报表选择, 表设置列表, 中小学拆分
    /// </summary>
    public interface IJTableCollection
    {
        /// <summary>
        /// 单位应填报的报表, 没有时为 None
        /// </summary>
        Reporters CheckReporter(JTableSetting setting);

        /// <summary>
        /// 单位各表的设置, 按显示顺序
        /// </summary>
        ObservableCollection<JTableSettingItem> Get(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState);

        /// <summary>
        /// 打印/预览用的各表设置 (只读)
        /// </summary>
        ObservableCollection<JTableSettingItem> GetJBPrinter(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState);

        /// <summary>
        /// 中小学拆分: 结果写入 datas, 按比例拆分时学生数为零返回 false
        /// </summary>
        bool Spliter(ModelReporter reporter, JTableSetting setting, ModelJTableDataState dataState, List<ModelJTableMapping> mappings, DataTable[] datas);
    }
}
