/*
 * Holds one unit's codes, names and counts, plus a dictionary of extra values, and copies itself
 * through Clone. LSGXDM and XXLBDM are read by JTableValidate as the lsgxdm and xxlbdm formula
 * parameters. A clone gets its own dictionary, but the objects stored in it are the same
 * references as in the original.
 */
using System;
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 基表单位设置
    /// </summary>
    public class JTableSetting : ICloneable
    {
        /// <summary>
        /// 单位代码
        /// </summary>
        private string _DWDM;
        public string DWDM
        {
            get { return _DWDM; }
            set { _DWDM = value; }
        }

        /// <summary>
        /// 单位名称
        /// </summary>
        private string _DWMC;
        public string DWMC
        {
            get { return _DWMC; }
            set { _DWMC = value; }
        }

        /// <summary>
        /// 地区代码
        /// </summary>
        private string _DQDM;
        public string DQDM
        {
            get { return _DQDM; }
            set { _DQDM = value; }
        }

        /// <summary>
        /// 地区名称
        /// </summary>
        private string _DQMC;
        public string DQMC
        {
            get { return _DQMC; }
            set { _DQMC = value; }
        }

        /// <summary>
        /// 隶属关系代码
        /// </summary>
        private short _LSGXDM;
        /// <summary>
        /// Turned into text with ToString when it is passed to validation formulas as lsgxdm.
        /// </summary>
        public short LSGXDM
        {
            get { return _LSGXDM; }
            set { _LSGXDM = value; }
        }

        /// <summary>
        /// 隶属关系名称
        /// </summary>
        private string _LSGX;
        public string LSGX
        {
            get { return _LSGX; }
            set { _LSGX = value; }
        }

        /// <summary>
        /// 学校类别代码
        /// </summary>
        private short _XXLBDM;
        /// <summary>
        /// Passed to validation formulas as xxlbdm, in the same way as LSGXDM.
        /// </summary>
        public short XXLBDM
        {
            get { return _XXLBDM; }
            set { _XXLBDM = value; }
        }

        /// <summary>
        /// 学校类别名称
        /// </summary>
        private string _XXLB;
        public string XXLB
        {
            get { return _XXLB; }
            set { _XXLB = value; }
        }

        /// <summary>
        /// 城乡分类代码
        /// </summary>
        private short _CXFLDM;
        public short CXFLDM
        {
            get { return _CXFLDM; }
            set { _CXFLDM = value; }
        }

        /// <summary>
        /// 机构数
        /// </summary>
        private int _JGS;
        public int JGS
        {
            get { return _JGS; }
            set { _JGS = value; }
        }

        /// <summary>
        /// 中小学类别 (1: 合并学校)
        /// </summary>
        private int _ZXXLB;
        public int ZXXLB
        {
            get { return _ZXXLB; }
            set { _ZXXLB = value; }
        }

        /// <summary>
        /// 单位选项 (0: 学校)
        /// </summary>
        private sbyte _DWOption;
        public sbyte DWOption
        {
            get { return _DWOption; }
            set { _DWOption = value; }
        }

        /// <summary>
        /// 拆分等过程中产生的设置值
        /// </summary>
        private Dictionary<string, object> _SettingValues = new Dictionary<string, object>();
        /// <summary>
        /// Starts as an empty dictionary so values can be added without a null check. If the setter
        /// stores null, Clone throws, because it builds a new dictionary from this one.
        /// </summary>
        public Dictionary<string, object> SettingValues
        {
            get { return _SettingValues; }
            set { _SettingValues = value; }
        }

        /// <summary>
        /// 复制设置, 保持运行时类型
        /// </summary>
        public virtual object Clone()
        {
            // MemberwiseClone keeps the runtime type, so cloning a JTableSettingItem returns a
            // JTableSettingItem with every field copied shallowly.
            JTableSetting setting = (JTableSetting)this.MemberwiseClone();
            // A new dictionary, so adding or removing keys on the copy leaves the original
            // untouched; the stored values themselves are still shared.
            setting._SettingValues = new Dictionary<string, object>(_SettingValues);
            return setting;
        }
    }
}
