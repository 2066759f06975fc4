/*
 * Records one unit's base-table data state: its codes, save and validation status, the
 * primary/secondary school split mode and extra data, unit option, empty-table note, update time
 * and version, and the contact fields. Each property is a plain wrapper with no checks. The status
 * codes are raw sbyte values, not enums, so any value from -128 to 127 can be stored.
 */
using System;

namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 单位的基表数据状态
    /// </summary>
    public class ModelJTableDataState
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
        /// 地区代码
        /// </summary>
        private string _DQDM;
        public string DQDM
        {
            get { return _DQDM; }
            set { _DQDM = value; }
        }

        /// <summary>
        /// 状态: 1 暂存, 2 校验通过
        /// </summary>
        private sbyte _State;
        /// <summary>
        /// The field starts at 0, which is neither of the documented codes, so a new object that
        /// has not been filled reads as having no state.
        /// </summary>
        public sbyte State
        {
            get { return _State; }
            set { _State = value; }
        }

        /// <summary>
        /// 数据是否有效
        /// </summary>
        private sbyte _DataValid;
        /// <summary>
        /// This is an sbyte, not a bool, so a caller has to choose which values count as valid.
        /// </summary>
        public sbyte DataValid
        {
            get { return _DataValid; }
            set { _DataValid = value; }
        }

        /// <summary>
        /// 中小学拆分方式: 0 不拆分, 1 自动(按比例), 2 手工
        /// </summary>
        private sbyte _ZXXCFMode;
        /// <summary>
        /// A raw code, and nothing here checks that it stays within the documented 0–2.
        /// </summary>
        public sbyte ZXXCFMode
        {
            get { return _ZXXCFMode; }
            set { _ZXXCFMode = value; }
        }

        /// <summary>
        /// 中小学拆分扩展信息
        /// </summary>
        private string _ZXXCFExtend;
        public string ZXXCFExtend
        {
            get { return _ZXXCFExtend; }
            set { _ZXXCFExtend = value; }
        }

        /// <summary>
        /// 单位选项 (会计/行政)
        /// </summary>
        private sbyte _DWOption;
        /// <summary>
        /// Stored as a raw sbyte, with no conversion to an enum here.
        /// </summary>
        public sbyte DWOption
        {
            get { return _DWOption; }
            set { _DWOption = value; }
        }

        /// <summary>
        /// 空表说明
        /// </summary>
        private string _NullDescription;
        public string NullDescription
        {
            get { return _NullDescription; }
            set { _NullDescription = value; }
        }

        /// <summary>
        /// 更新时间
        /// </summary>
        private DateTime _UpdateTime;
        /// <summary>
        /// Defaults to DateTime.MinValue when never set.
        /// </summary>
        public DateTime UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }

        /// <summary>
        /// 版本
        /// </summary>
        private string _Version;
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        /// <summary>
        /// 填报人
        /// </summary>
        private string _TBR = string.Empty;
        /// <summary>
        /// TBR, FZR and TEL start as "", so unset contact fields read as empty strings. DWDM, DQDM
        /// and the other strings start as null.
        /// </summary>
        public string TBR
        {
            get { return _TBR; }
            set { _TBR = value; }
        }

        /// <summary>
        /// 负责人
        /// </summary>
        private string _FZR = string.Empty;
        public string FZR
        {
            get { return _FZR; }
            set { _FZR = value; }
        }

        /// <summary>
        /// 联系电话
        /// </summary>
        private string _TEL = string.Empty;
        public string TEL
        {
            get { return _TEL; }
            set { _TEL = value; }
        }
    }
}
