/*
 * Holds the process-wide session settings: year, database option, configuration paths, version,
 * paper type, comparison settings and account. Instance is created on first access, and the host
 * assigns each property before use; nothing here sets defaults, so readers such as DALFxbjy and
 * setting_jbdbyy see null or zero until the host sets a value. ModelAccount carries the account's
 * DWDM, DQDM and type.
 */
using System;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;

namespace Beldevo.Year_2020_Rep.Configuration
{
    /// <summary>
    /// 当前用户上下文, 由宿主程序在登录后设置
    /// </summary>
    public class UserContext
    {
        private static UserContext _Instance = null;
        public static UserContext Instance
        {
            get
            {
                // The first read creates the one shared instance and every later read returns it,
                // so values set through Instance last for the whole process.
                if (_Instance == null)
                {
                    _Instance = new UserContext();
                }
                return _Instance;
            }
        }

        #region 属性

        /// <summary>
        /// CurrentYear selects jtable/{year}/setting_jbdbyy.xml. It also sets the table{year} and
        /// table{year-1} attribute names read from that file and the report XML folder that
        /// DataAchieve uses.
        /// </summary>
        private int _CurrentYear;
        /// <summary>
        /// 当前年度
        /// </summary>
        public int CurrentYear
        {
            get { return _CurrentYear; }
            set { _CurrentYear = value; }
        }

        private DataBaseOptions _DataBaseOption;
        /// <summary>
        /// 数据库选项
        /// </summary>
        public DataBaseOptions DataBaseOption
        {
            get { return _DataBaseOption; }
            set { _DataBaseOption = value; }
        }

        private string _CurrentYearConfigPath;
        /// <summary>
        /// 当前年度配置文件目录 (决算导入规则在其 jsdr 子目录)
        /// </summary>
        public string CurrentYearConfigPath
        {
            get { return _CurrentYearConfigPath; }
            set { _CurrentYearConfigPath = value; }
        }

        private string _HorizontalPaperType;
        /// <summary>
        /// 横向纸张类型 (Reports/{年度}/{纸张类型}/ 目录)
        /// </summary>
        public string HorizontalPaperType
        {
            get { return _HorizontalPaperType; }
            set { _HorizontalPaperType = value; }
        }

        private string _Version;
        /// <summary>
        /// 程序版本
        /// </summary>
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        private ModelComparedSetting _ComparSetting;
        /// <summary>
        /// 与上年对比的设置
        /// </summary>
        public ModelComparedSetting ComparSetting
        {
            get { return _ComparSetting; }
            set { _ComparSetting = value; }
        }

        /// <summary>
        /// Account must be set before DALFxbjy.lastYearHasData runs, because its DWDM forms the
        /// last-year database file name.
        /// </summary>
        private ModelAccount _Account;
        /// <summary>
        /// 当前账套
        /// </summary>
        public ModelAccount Account
        {
            get { return _Account; }
            set { _Account = value; }
        }

        #endregion
    }

    /// <summary>
    /// 账套
    /// </summary>
    public class ModelAccount
    {
        private string _DWDM;
        public string DWDM
        {
            get { return _DWDM; }
            set { _DWDM = value; }
        }

        private string _DQDM;
        public string DQDM
        {
            get { return _DQDM; }
            set { _DQDM = value; }
        }

        private AccountTypeOptions _Type;
        public AccountTypeOptions Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
    }
}
