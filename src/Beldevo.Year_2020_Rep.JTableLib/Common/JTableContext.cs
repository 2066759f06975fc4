/*
 * Holds shared state for JTable reporting in one lazily created instance: the year, the table
 * settings, the data access object, the data state and the reporter setting. Assigning
 * ReporterSetting drops the cached mapping list, registers monitored cells from the copy,
 * calculate and trigger rules, and loads each table's mapping, empty DataTable and template bytes
 * into TempFile. File paths come from Year, so Year must be set before ReporterSetting. It also
 * relays reporter-info and cell-selection events, and hands out ID values that only rise.
 */
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;
using GrapeCity.Windows.SpreadSheet;
using GrapeCity.Windows.SpreadSheet.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using System.Linq;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    public class JTableContext
    {
        private static JTableContext _Instance;
        /// <summary>
        /// Created on first read. The constructor is private, so this property is the only way to
        /// get an instance.
        /// </summary>
        public static JTableContext Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new JTableContext();
                }
                return _Instance;
            }
        }

        public event EventHandler<ReporterInfoChangeEventArgs> OnReporterInfoChangedHandler;
        public event EventHandler<ReporterInfoChangeEventArgs> OnReporterInfoWillChangeHandler;

        public event EventHandler<CellEventArgs> OnCellSelectedHandler;

        private int _Year;
        private string _LastSelectedTableName;
        private JTableSetting _Setting;
        private IDataAchieve _DataAchieve;
        private ModelJTableDataState _DataState;
        private ModelReporter _ReporterSetting;
        private List<ModelJTableMapping> _AllMapping;

        /// <summary>
        /// Starts at 1. It is changed only through Interlocked calls in SetMaxGJCFID and
        /// IncreaseMaxGJCFID.
        /// </summary>
        private long MaxGJCFID = 1;

        /// <summary>
        /// 初始化
        /// </summary>
        private JTableContext()
        {
            // Created here so that AddJTableCellMonitorDic and Reset work before any reporter
            // setting is assigned.
            JTableCellMonitorDic = new Dictionary<string, Dictionary<string, string>>(); 
        }

        public int Year
        {
            get { return _Year; }
            set { this._Year = value; }
        }

        public string LastSelectedTableName
        {
            get { return _LastSelectedTableName; }
            set { this._LastSelectedTableName = value; }
        }

        /// <summary>
        /// JTable配置文件路径
        /// </summary>
        /// <returns></returns>
        public string JTableReprotXMLPath()
        {
            // Depends on Year, so the result changes when Year changes.
            return ReporterConfigratrue.GetReprotXMLPath(Year);
        }

        public string JTableXMLFolder()
        {
            return ReporterConfigratrue.GetReprotXMLFolder(Year);
        }

        public string JTableSSXMLPath(string ssxxl_xml)
        {
            // Joins a relative file name to the folder for the current Year. SetTempFile uses this
            // both for the table's own XML file and for the template path read from it.
            return System.IO.Path.Combine(ReporterConfigratrue.GetReprotXMLFolder(Year), ssxxl_xml);
        }

        public JTableSetting Setting
        {
            get { return _Setting; }
            // Clearing the cache makes the next GetAllMapping call rebuild the list.
            set { _Setting = value; this._AllMapping = null; }
        }

        public IDataAchieve DataAchieve
        {
            get { return _DataAchieve; }
            set { _DataAchieve = value; }
        }

        public ModelJTableDataState DataState
        {
            get { return _DataState; }
            set { _DataState = value; }
        }

        public ModelReporter ReporterSetting
        {
            get { return _ReporterSetting; }
            set 
            { 
                // The value must be non-null, because both helpers read its lists. SetTempFile
                // reads files from disk, so a missing mapping or template file makes this
                // assignment throw, after the monitor entries have already been added.
                _ReporterSetting = value;
                _AllMapping = null;
                SetJTableCellMonitorDic(value);
                SetTempFile(value);
            }
        }

        /// <summary>
        /// Builds the list once, with one mapping per entry in ReporterSetting.Tables, looked up by
        /// Sign for the current Year and kept in table order. Returns null while ReporterSetting is
        /// null. The list stays cached until Setting or ReporterSetting is assigned again.
        /// </summary>
        public List<ModelJTableMapping> GetAllMapping()
        {
            if (ReporterSetting != null && _AllMapping == null)
            {
                _AllMapping = new List<ModelJTableMapping>();
                List<string> signs = new List<string>();
                for (int i = 0; i < ReporterSetting.Tables.Count; i++)
                {
                    signs.Add(ReporterSetting.Tables[i].Sign);
                }
                for (int j = 0; j < signs.Count; j++)
                {
                    _AllMapping.Add(ReporterConfigratrue.GetMapping(Year, signs[j]));
                }
            }
            return _AllMapping;
        }

        /// <summary>
        /// Action codes are joined as strings. If a column is registered first by a copy ("1") and
        /// then by a calculate ("2"), it holds "12". Registering the same code twice gives "11".
        /// </summary>
        public void AddJTableCellMonitorDic(string dataTableName, string dataColumnName, string actiontype)
        {
            if (JTableCellMonitorDic.ContainsKey(dataTableName))
            {
                if (JTableCellMonitorDic[dataTableName].ContainsKey(dataColumnName))
                {
                    JTableCellMonitorDic[dataTableName][dataColumnName] += actiontype;
                }
                else
                {
                    JTableCellMonitorDic[dataTableName].Add(dataColumnName, actiontype);
                }
            }
            else
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add(dataColumnName, actiontype);
                JTableCellMonitorDic.Add(dataTableName, dictionary);
            }
        }

        /// <summary>
        /// Copy sources get code "1", calculate parameters "2" and trigger parameters "3". Copys
        /// must be non-null, while Calculates and Triggers may be null. Entries added for an
        /// earlier setting stay until Reset is called.
        /// </summary>
        private void SetJTableCellMonitorDic(ModelReporter reporterSetting)
        {
            //<copy></copy>
            List<ModelCopy> Copys = reporterSetting.Copys;
            for (int i = 0; i < Copys.Count; i++)
            {
                ModelCopy modelCopy = Copys[i];
                AddJTableCellMonitorDic(modelCopy.FromTable, modelCopy.FromCell, "1");
            }

            //<Calculate></Calculate>
            List<ModelCalculate> Calculates = reporterSetting.Calculates;
            if (Calculates != null)
            {
                for (int i = 0; i < Calculates.Count; i++)
                {
                    ModelCalculate modelCalculate = Calculates[i];
                    for (int j = 0; j < modelCalculate.Rule.Parameters.Count; j++)
                    {
                        ModelRuleParameter modelRuleParameter = modelCalculate.Rule.Parameters[j];
                        AddJTableCellMonitorDic(modelRuleParameter.Table, modelRuleParameter.Cell, "2");
                    }
                }
            }

            //<Trigger></Trigger>
            List<ModelTrigger> Triggers = reporterSetting.Triggers;
            if (Triggers != null)
            {
                for (int i = 0; i < Triggers.Count; i++)
                {
                    ModelTrigger modelTrigger = Triggers[i];
                    for (int j = 0; j < modelTrigger.Rule.Parameters.Count; j++)
                    {
                        ModelRuleParameter modelRuleParameter = modelTrigger.Rule.Parameters[j];
                        AddJTableCellMonitorDic(modelRuleParameter.Table, modelRuleParameter.Cell, "3");
                    }
                }
            }
        }

        /// <summary>
        /// JTable表格监视配置，保存时，检查此配置规则。
        /// {数据表名,{数据列名，操作类型：1：复制，2：计算，3：触发}}
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _JTableCellMonitorDic;
        /// <summary>
        /// The setter is private, and the constructor is its only caller, so the dictionary
        /// instance never changes.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> JTableCellMonitorDic
        {
            get { return _JTableCellMonitorDic; }
            private set { this._JTableCellMonitorDic = value; }
        }

        /// <summary>
        /// Packs the four values into new event args. Does nothing when no handler is attached.
        /// </summary>
        public void RaiseReporterInfoChanged(object sender, string fzr, string tbr, string lxfs, DateTime tbrq)
        {
            if (OnReporterInfoChangedHandler != null)
            {
                OnReporterInfoChangedHandler(sender, new ReporterInfoChangeEventArgs() { fzr = fzr, tbr = tbr, lxfs = lxfs, tbrq = tbrq });
            }
        }
        /// <summary>
        /// Hands the caller's args object to handlers as it is.
        /// </summary>
        public void RaiseReporterInfoWillChange(object sender, ReporterInfoChangeEventArgs arg)
        {
            if (OnReporterInfoWillChangeHandler != null)
            {
                OnReporterInfoWillChangeHandler(sender, arg);
            }
        }

        public void RaiseCellSelected(object sender, CellEventArgs arg)
        {
            if (OnCellSelectedHandler != null)
            {
                OnCellSelectedHandler(sender, arg);
            }
        }


        /// <summary>
        /// 临时文件
        /// </summary>
        private Dictionary<string, GenericKV<ModelJTableMapping, DataTable, byte[]>> _TempFile;
        public Dictionary<string, GenericKV<ModelJTableMapping, DataTable, byte[]>> TempFile
        {
            get { return _TempFile; }
            set { this._TempFile = value; }
        }
        /// <summary>
        /// Replaces TempFile on each call, keyed by table Sign. For each table it reads the mapping
        /// XML named Sign plus ".xml", converts the mapping to a DataTable and loads the template
        /// file's bytes. A repeated Sign makes Dictionary.Add throw.
        /// </summary>
        public void SetTempFile(ModelReporter reporterSetting)
        {
            TempFile = new Dictionary<string, GenericKV<ModelJTableMapping, DataTable, byte[]>>();
            List<ModelReporterItem> modelReporterItemList = reporterSetting.Tables;
            for (int i = 0; i < modelReporterItemList.Count; i++)
            {
                ModelReporterItem item = modelReporterItemList[i];
                ModelJTableMapping TableMaping = ReporterConfigratrue.ReadMapping(JTableSSXMLPath(item.Sign + ".xml"));
                DataTable tempDataTable = ReporterConfigratrue.MappingToDatatable(TableMaping);

                string templatePath = JTableSSXMLPath(TableMaping.TemplatePath);
                byte[] templateBytes = null;
                // FileShare.ReadWrite lets the template be opened even while another handle has it
                // open for writing.
                using (FileStream templateStream = new FileStream(templatePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))//读取模板流
                {
                    templateBytes = new byte[templateStream.Length];
                    templateStream.Read(templateBytes, 0, templateBytes.Length);
                }

                TempFile.Add(item.Sign, new GenericKV<ModelJTableMapping, DataTable, byte[]>(TableMaping, tempDataTable, templateBytes));
            }
        }

        /// <summary>
        /// Clears only the monitor dictionary. TempFile, the mapping cache and MaxGJCFID are left
        /// as they are.
        /// </summary>
        public void Reset()
        {
            JTableCellMonitorDic.Clear();
        }

        /// <summary>
        /// Never lowers the value. If the current value is 5, passing 3 returns 5 and passing 8
        /// returns 8.
        /// </summary>
        public long SetMaxGJCFID(long maxGJCFID)
        {
            maxGJCFID = Math.Max(maxGJCFID, this.MaxGJCFID);
            System.Threading.Interlocked.Exchange(ref MaxGJCFID, maxGJCFID);
            return MaxGJCFID;
        }
        public long IncreaseMaxGJCFID()
        {
            // The increment is atomic. The value returned is read separately afterwards.
            System.Threading.Interlocked.Increment(ref MaxGJCFID);
            return MaxGJCFID;
        }
    }

    /// <summary>
    /// Carries the four reporter-info values raised through RaiseReporterInfoChanged.
    /// </summary>
    public class ReporterInfoChangeEventArgs : EventArgs
    {
        private string _fzr;
        public string fzr
        {
            get { return _fzr; }
            set { _fzr = value; }
        }

        private string _tbr;
        public string tbr
        {
            get { return _tbr; }
            set { _tbr = value; }
        }

        private string _lxfs;
        public string lxfs
        {
            get { return _lxfs; }
            set { _lxfs = value; }
        }

        private DateTime _tbrq;
        public DateTime tbrq
        {
            get { return _tbrq; }
            set { _tbrq = value; }
        }
    }


}
