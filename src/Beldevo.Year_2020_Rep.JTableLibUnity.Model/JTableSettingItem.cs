/*
 * Extends the unit settings with one table's identity, display names, split keys, source-region
 * fields and a Child template. It inherits Clone, so copying an item returns the derived type with
 * every field copied shallowly.
 */
using System;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 基表中一张表的设置
    /// </summary>
    public class JTableSettingItem : JTableSetting
    {
        /// <summary>
        /// 表标识, 如 j1_1
        /// </summary>
        private string _Sign;
        public string Sign
        {
            get { return _Sign; }
            set { _Sign = value; }
        }

        /// <summary>
        /// 表名称
        /// </summary>
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// 表名称2 (拆分表显示名)
        /// </summary>
        private string _Name2;
        public string Name2
        {
            get { return _Name2; }
            set { _Name2 = value; }
        }

        /// <summary>
        /// 数据表名
        /// </summary>
        private string _DataTableName;
        public string DataTableName
        {
            get { return _DataTableName; }
            set { _DataTableName = value; }
        }

        /// <summary>
        /// 是否只读
        /// </summary>
        private bool _ReadOnly;
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; }
        }

        /// <summary>
        /// 中小学拆分学校类别
        /// </summary>
        private short _zxxcfxxlb;
        /// <summary>
        /// Same name as the zxxcfxxlb data column that JTableValidate uses to pair rows across
        /// tables.
        /// </summary>
        public short zxxcfxxlb
        {
            get { return _zxxcfxxlb; }
            set { _zxxcfxxlb = value; }
        }

        /// <summary>
        /// 国家拆分(非同级拆分)序号
        /// </summary>
        private short _gjcf;
        /// <summary>
        /// Same name as the gjcf data column that JTableValidate compares when it pairs rows of the
        /// same year.
        /// </summary>
        public short gjcf
        {
            get { return _gjcf; }
            set { _gjcf = value; }
        }

        /// <summary>
        /// 保留标识
        /// </summary>
        private int _Reserved;
        public int Reserved
        {
            get { return _Reserved; }
            set { _Reserved = value; }
        }

        /// <summary>
        /// 机构数 (校验用)
        /// </summary>
        private int _Reserved2;
        public int Reserved2
        {
            get { return _Reserved2; }
            set { _Reserved2 = value; }
        }

        /// <summary>
        /// 来源地区代码
        /// </summary>
        private string _SourceDQDM;
        public string SourceDQDM
        {
            get { return _SourceDQDM; }
            set { _SourceDQDM = value; }
        }

        /// <summary>
        /// 来源地区名称
        /// </summary>
        private string _SourceDQMC;
        public string SourceDQMC
        {
            get { return _SourceDQMC; }
            set { _SourceDQMC = value; }
        }

        /// <summary>
        /// 来源隶属关系代码
        /// </summary>
        private short _SourceLSGXDM;
        public short SourceLSGXDM
        {
            get { return _SourceLSGXDM; }
            set { _SourceLSGXDM = value; }
        }

        /// <summary>
        /// 来源隶属关系名称
        /// </summary>
        private string _SourceLSGXMC;
        public string SourceLSGXMC
        {
            get { return _SourceLSGXMC; }
            set { _SourceLSGXMC = value; }
        }

        /// <summary>
        /// 备注说明
        /// </summary>
        private string _BZSM;
        public string BZSM
        {
            get { return _BZSM; }
            set { _BZSM = value; }
        }

        /// <summary>
        /// 是否数据复制
        /// </summary>
        private bool _IsDataCopy;
        public bool IsDataCopy
        {
            get { return _IsDataCopy; }
            set { _IsDataCopy = value; }
        }

        /// <summary>
        /// 是否非同级拆分的父表
        /// </summary>
        private bool _IsGJCFParent;
        public bool IsGJCFParent
        {
            get { return _IsGJCFParent; }
            set { _IsGJCFParent = value; }
        }

        /// <summary>
        /// 非同级拆分子表的设置模板
        /// </summary>
        private JTableSettingItem _Child;
        /// <summary>
        /// The inherited Clone copies this reference as it is, so a clone and its original share
        /// one Child object and changes made through either one are seen by both.
        /// </summary>
        public JTableSettingItem Child
        {
            get { return _Child; }
            set { _Child = value; }
        }

        public override string ToString()
        {
            // Name2 is used when it is set; when Name2 is null or empty, Name is returned, and
            // that can itself be null.
            return string.IsNullOrEmpty(Name2) ? Name : Name2;
        }
    }
}
