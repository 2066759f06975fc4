using System;
using System.Data;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    /// <summary>
    /// 基表数据的读取与保存, 由宿主程序提供实现
    /// </summary>
    public interface IDataAchieve
    {
        /// <summary>
        /// 读取单位的各表数据
        /// </summary>
        DataSet Achieve(string[] tables, string dwdm);

        /// <summary>
        /// 读取单位的数据状态, 没有时返回 null
        /// </summary>
        ModelJTableDataState AchieveDataState(string dwdm);

        /// <summary>
        /// 保存数据状态
        /// </summary>
        bool Save(ModelJTableDataState state);

        /// <summary>
        /// 保存数据状态和各表数据
        /// </summary>
        bool Save(ModelJTableDataState state, string[] tableNames, DataSet ds);

        /// <summary>
        /// 删除单位的全部校验提示
        /// </summary>
        void DeleteValidtip(string dwdm);

        /// <summary>
        /// 删除单位某张表的校验提示
        /// </summary>
        void DeleteValidtip(string dwdm, string sign);

        /// <summary>
        /// 删除单位在这些表中的数据
        /// </summary>
        void DeleteDatatables(string[] tables, string dwdm);

        /// <summary>
        /// 删除单位在这些表中的数据以及数据状态和校验提示
        /// </summary>
        void DeleteDataStateVaildTipWithJTable(string[] tables, string dwdm);

        /// <summary>
        /// 非同级拆分来源地区名称
        /// </summary>
        string GJCFDQMC(string dqdm);

        /// <summary>
        /// 非同级拆分来源隶属关系名称
        /// </summary>
        string GJCFLSGX(short lsgxdm);
    }
}
