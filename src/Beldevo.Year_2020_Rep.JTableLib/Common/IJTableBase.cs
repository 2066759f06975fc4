using System;
using System.Data;
using System.IO;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// Parameterless callback with no result; any void method taking no arguments fits.
    /// </summary>
    public delegate void HidWindow();

    /// <summary>
    /// 统计表显示接口：标识可用于显示统计表的对象
    /// </summary>
    public interface IJTableBase : IDisposable
    {
        #region 事件 

        /// <summary>
        /// 单元格值改变
        /// </summary>
        event EventHandler<JTableCellValueChanged> JTableCellValueChangedHandler;

        #endregion

        /// <summary>
        /// 设置
        /// </summary>   
        JTableSettingItem Setting { get; set; }

        #region 对外接口

        /// <summary>
        /// 获取表格数据
        /// </summary>
        /// <returns></returns>
        DataTable[] AchieveData();

        /// <summary>
        /// 获取Excel文档
        /// </summary>
        /// <returns></returns>
        Stream[] AchieveExcel();

        /// <summary>
        /// 清除已设置的标记
        /// </summary>
        void ClearMark();

        /// <summary>
        /// 清除可编辑单元格
        /// </summary>
        void ClearWriteableCells();

        /// <summary>
        /// 设置可编辑单元格为0
        /// </summary>
        void ClearCellsTo0();

        /// <summary>
        /// Reads one value addressed by the name of a DataTable and the name of one of its columns.
        /// </summary>
        object GetValue(string datatableName, string dataColumnName);

        /// <summary>
        /// 初始化组件
        /// </summary>
        /// <param name="setting">配置</param>
        void Init(JTableSettingItem setting);

        /// <summary>
        /// 设置标记
        /// </summary>
        /// <param name="ZXXCFXXLB">数据类别</param>
        /// <param name="GJCF">读写属性</param>
        /// <param name="Reserved">检查属性</param>
        bool Mark(short ZXXCFXXLB, short GJCF, short Reserved, params string[] fieldCells);

        /// <summary>
        /// 将数据渲染至视图
        /// </summary>
        void RerenderDataToView();

        /// <summary>
        /// Writes one value at the same table-and-column address that GetValue reads from.
        /// </summary>
        void SetValue(string datatableName, string dataColumnName, object value);

        /// <summary>
        /// 显示数据
        /// </summary>
        /// <param name="datas"></param>
        void ShowData(params DataTable[] datas);

        #endregion
    }
}
