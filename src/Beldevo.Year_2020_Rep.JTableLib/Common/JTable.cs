/*
 * A spreadsheet control that opens a form template, binds the configured mapping items to sheet
 * cells, shows one data row in them, checks and rounds what the user types, and writes the values
 * back into a DataTable. Init opens the template and calls PreInit to set sheet options and, for
 * editable forms, the edit, clipboard, scroll and key handlers. It then calls ReanderFormat to
 * build the column-to-cell lookups that almost every other member reads. ShowData then picks the
 * data row's table and RenderData pushes its values into the cells, dividing by each item's Rate.
 * AchieveData reverses that path, multiplying by Rate and storing whole numbers in row 0. ShowData
 * must run before RenderData, AchieveData or RerenderDataToView, because the data table stays null
 * until then.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Windows.SpreadSheet.UI;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// J表展示控件，继承于GcSpreadSheet。
    /// 入口：Init
    /// 出口：AchieveData
    /// </summary>
    public class JTable :GrapeCity.Windows.SpreadSheet.UI.GcSpreadSheet, IJTableBase, IDisposable
    {
        /// <summary>
        /// 正则表达式-验证浮点型数字，小数最多2位
        /// </summary>
        private static System.Text.RegularExpressions.Regex ValueFloat2Regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+([.]{1}[0-9]{1,2}){0,1}$");
        /// <summary>
        /// 正则表达式-用于验证浮点型数字
        /// </summary>
        private static System.Text.RegularExpressions.Regex ValueFloatRegex = new System.Text.RegularExpressions.Regex(@"^[0-9]+([.]{1}[0-9]+){0,1}$");
        /// <summary>
        /// Matches only unsigned strings of digits. AchieveData tests the rounded "F0" text with
        /// it, so any negative result such as "-124" fails the test, while positive whole numbers
        /// of any length pass.
        /// </summary>
        private static System.Text.RegularExpressions.Regex ValueLongRegex = new System.Text.RegularExpressions.Regex(@"^\d+$");
        /// <summary>
        /// Size and origin of the last copied selection. JTable_ClipboardChanged records them, and
        /// JTable_ClipboardPasting and IsCopy read them. An origin index of -1 means no copy is
        /// waiting to be pasted, which is the state at start and after each handled paste.
        /// </summary>
        private int rowCount =0;
        private int columnCount = 0;
        private int columnIndex = -1;
        private int rowIndex = -1;
        /// <summary>
        /// 数据列名与单元格的对应关系
        /// </summary>
        private Dictionary<String, ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>> DataColumnNameToCellDic;
        /// <summary>
        /// 临时数据
        /// </summary>
        private System.Data.DataTable tempData;
        /// <summary>
        /// 被标注的格子及其原背景
        /// </summary>
        private List<Unity.GenericKV<GrapeCity.Windows.SpreadSheet.Data.Cell, Brush>> MarkedCell = new List<Unity.GenericKV<GrapeCity.Windows.SpreadSheet.Data.Cell, Brush>>();
        /// <summary>
        /// 纳税人识别号，填报人，联系方式以及填报日期的点击事件集合
        /// </summary>
        private HashSet<int[]> CellTBR_FZR_LSFS_TBRQClickListened = new HashSet<int[]>(new ArrayIEqualityComparer());
        /// <summary>
        /// 记录数据列与SpreadSheet单元格的对应关系
        /// </summary>
        private Dictionary<int[], String> DataCellListened = new Dictionary<int[], String>(new ArrayIEqualityComparer());
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(Beldevo.Year_2020_Rep.JTableLib.Common.JTable));
        /// <summary>
        /// Only the column lookup and the Unloaded hook are set up here. The sheet content, the
        /// mapping and all edit handlers come from Init, so Init must run before other members are
        /// used.
        /// </summary>
        public JTable() : base()
        {
            DataColumnNameToCellDic = new Dictionary<String, ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>>();
            this.Unloaded += new RoutedEventHandler(JTable_Unloaded);
        }

        /// <summary>
        /// The finalizer only writes a debug log line. Data and event links are released by
        /// Dispose, not here.
        /// </summary>
        ~JTable()
        {
            log.Debug(" ~JTable()");
        }
        #region 公共属性
        /// <summary>
        /// Set by either Init overload. Every lookup, formatter and navigation rule in this class
        /// reads cell positions from its Items list.
        /// </summary>
        private  ModelJTableMapping _Mapping;
        /// <summary>
        /// Init(ModelJTableMapping) does not assign this field. PreInit, ReanderFormat and
        /// removeEvent check it for null and then act as if the form were read-only.
        /// </summary>
        private  JTableSettingItem _Setting;
        /// <summary>
        /// 用此事件来监控单元格的value发生变化。
        /// </summary>
        public event EventHandler<JTableCellValueChanged> JTableCellValueChangedHandler;
  

        public ModelJTableMapping Mapping
        {
            get { return _Mapping; }
            private set{_Mapping=value;}
        }

        public JTableSettingItem Setting
        {
            get { return _Setting; }
            set { _Setting = value; }
        }
        #endregion

        #region 实现IJtableBase公共方法
            /// <summary>
        /// 保存面板数据到DataSet里，并且以数组的形式返回。
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable[] AchieveData()
        {
            tempData.Tag(this);
            // Only row 0 is read and written. tempData is assigned by ShowData, and there is no
            // null check here, so ShowData must have run first.
            System.Data.DataRow dr = tempData.Rows[0];
            dr.BeginEdit();
            bool noneOutOfIntRange;
            // The whole pass is repeated whenever a value fails the whole-number check. The
            // failing cell is reset to "0" and the foreach is left, so the next pass reads 0 for
            // it. The loop ends after a pass in which no cell had to be reset.
            do
            {
                noneOutOfIntRange = false;
                //重新刷新
                foreach (var item in this.DataColumnNameToCellDic)
                {
                    // Only data cells that are not formula-driven and have a sheet cell take the
                    // numeric path. All other items, including those without a cell, fall through
                    // to the fixed-column switch below.
                    if (item.Value.Item.IsDataCell && item.Value.Item.DataOption != ReadWriteOptions.ReadFormula && item.Value.TResult != null)
                    {
                        object ValueObject = item.Value.TResult.Value;
                        //激活数值自动转换功能 by Rate
                        if (ValueObject != null && ValueObject != System.DBNull.Value)
                        {
                            //在申报的时候，所有数值都没有小数
                            double number = 0;
                            // For example, a cell showing 12.5 with Rate 10000 gives 125000 for
                            // the database. With Rate 0 or below, the raw value is used unchanged.
                            if (double.TryParse(ValueObject.ToString(), out number))
                            {
                                //激活数值自动转换功能 by Rate
                                if (item.Value.Item.Rate > 0)
                                {
                                    number = number * item.Value.Item.Rate;
                                }
                                else
                                {
                                    number = Convert.ToDouble(ValueObject);
                                }
                            }
                            else
                            {
                                // When parsing fails, TryParse leaves number at 0. The error is
                                // logged and the column is still written, as 0, further down.
                                log.Error(string.Format(" {0} [{1}]输入或粘贴的数值[{2}]不正确", item.Value.Item.Title, item.Value.Item.OrgPos, item.Value.TResult.Value));
                            }
                            // "F0" rounds to a whole number, so 123.6 becomes "124" and 123.4
                            // becomes "123". A negative result keeps its minus sign and fails
                            // ValueLongRegex.
                            string value = number.ToString("F0").Trim();
                            if (!ValueLongRegex.IsMatch(value))
                            {
                                // This is the one exception to the unsigned rule. In tables j1_7
                                // and j2_6, the columns j_nc_jzchj and j_hj_jzchj keep negative
                                // values and go straight on to long.TryParse.
                                if((tempData.TableName =="j1_7"||tempData.TableName=="j2_6")&&(item.Value.Item.DataColumnName=="j_nc_jzchj" || item.Value.Item.DataColumnName=="j_hj_jzchj" ))
                                {}
                                else
                                {
                                    log.Error(string.Format(" {0} [{1}]输入或粘贴的数值[{2}]不正确", item.Value.Item.Title,item.Value.Item.OrgPos, item.Value.TResult.Value));
                                    // Resetting the cell changes the sheet while the dictionary is
                                    // being read, so the foreach is left at once and the outer
                                    // loop starts a fresh pass.
                                    item.Value.TResult.Value = "0";
                                    noneOutOfIntRange = true;
                                    break;
                                }                                         
                            }
                            long v = 0;
                            // Digit strings too long for a long fail here. That column is skipped,
                            // and its previous row value is kept.
                            if (long.TryParse(value, out v) == false)
                            {
                                continue;
                            }
                            dr.SetField<long>(item.Value.Item.DataColumnName, v);
                        }
                        else
                        {
                            // A null or DBNull cell writes whatever the Converter extension
                            // returns for the column's data type, instead of leaving the field
                            // unchanged.
                            dr[item.Value.Item.DataColumnName] = tempData.Columns[item.Value.Item.DataColumnName].DataType.Converter();
                        }
                    }
                    else
                    {
                        //绑定一些定死了的列
                        switch (item.Value.Item.DataColumnName)
                        {
                            // dqdm always comes from Setting.DQDM, whatever the sheet shows.
                            case "dqdm":
                                dr[item.Value.Item.DataColumnName] = Setting.DQDM;
                                break;
                            // A tbrq item without a cell leaves the row untouched. Otherwise the
                            // cell text is parsed as a date, falling back to now, and stored as
                            // yyyy-MM-dd text.
                            case "tbrq":
                                if (item.Value.TResult == null)
                                {
                                    continue;
                                }
                                DateTime updateDate = DateTime.Now;
                                if (DateTime.TryParse(item.Value.TResult.Value.ToString(), out updateDate) == false)
                                {
                                    updateDate = DateTime.Now;
                                }

                                dr[item.Value.Item.DataColumnName] = updateDate.ToString("yyyy-MM-dd");
                                break;
                            // Other fixed or read-only columns copy the raw cell value with no
                            // conversion. Items without a cell leave the row value as loaded.
                            default:
                                if (item.Value.TResult != null)
                                {
                                    dr[item.Value.Item.DataColumnName] = item.Value.TResult.Value;
                                }
                                break;
                        }
                    }
                }
            } while (noneOutOfIntRange);
            dr.EndEdit();
            // The returned array holds the tempData instance itself, not a copy, so later edits
            // through this control also change what the caller holds.
            return new System.Data.DataTable[] { tempData };
        }
        
        /// <summary>
        /// 返回从文件读取的数据流
        /// </summary>
        /// <returns></returns>
        public Stream[] AchieveExcel()
        {
            // The whole control is written as XLS into memory and rewound to position 0, so the
            // caller can read from the start. The caller owns the stream and must dispose it.
            MemoryStream stream = new MemoryStream();
            this.SaveExcel(stream, ExcelFileFormat.XLS, ExcelSaveFlags.SaveCustomProperties | ExcelSaveFlags.SaveAsViewed);
            stream.Position = 0;
            return new Stream[] { stream };
        }

        /// <summary>
        /// 清除多个格子的红色标注
        /// </summary>
        public void ClearMark()
        {
            // Puts back the backgrounds that Mark recorded before painting cells red, then empties
            // the list so ShowNextMarkCell reports no more marks.
            if (MarkedCell.Count > 0)
            {
                foreach (var item in MarkedCell)
                {
                    item.Key1.Background = item.Key2;
                }
                MarkedCell.Clear();
            }
        }
                /// <summary>
        /// 清除当前面板所有可改的单元格值
        /// </summary>
        public void ClearWriteableCells()
        {
            // Writes the text "0" into every Write item's cell, reading positions straight from
            // ExcelPosition. Read and formula cells are left alone.
            List<ModelJTableMappingItem> items = this.Mapping.Items;
            ModelJTableMappingItem item = null;
            int i = 0;
            for (i = 0; i < items.Count; i++)
            {
                item = items[i];
                if (item.DataOption == ReadWriteOptions.Write)
                {
                    this.ActiveSheet.SetValue(item.ExcelPosition[0], item.ExcelPosition[1], SheetArea.Cells, "0", true);
                }
            }
        }
        /// <summary>
        /// 清除当前表单可写且有原表位置的格子置0
        /// </summary>
        public void ClearCellsTo0()
        {
            List<ModelJTableMappingItem> items = this.Mapping.Items;
            ModelJTableMappingItem item = null;
            int i = 0;
            for (i = 0; i < items.Count; i++)
            {
                item = items[i];
                // Wider than ClearWriteableCells: Read items that have an OrgPosition are also
                // zeroed, while Read items without one and all formula items keep their values.
                if (item.DataOption == ReadWriteOptions.Write || (item.DataOption == ReadWriteOptions.Read && item.OrgPosition!=null))
                {
                    this.ActiveSheet.SetValue(item.ExcelPosition[0], item.ExcelPosition[1], SheetArea.Cells, "0", true);
                }
            }
        }
        /// <summary>
        /// 通过行号和列号获取表单上对应的数据库字段名称
        /// </summary>
        /// <param name="row">行号</param>
        /// <param name="column">列号</param>
        /// <returns></returns>
        public string GetCellColumnName(int row, int column)
        {
            // Linear search over the mapping. The first item whose ExcelPosition equals (row,
            // column) wins, and null is returned when the cell is not mapped.
            ModelJTableMappingItem item = Mapping.Items.Find(x => x.ExcelPosition != null && x.ExcelPosition[0] == row && x.ExcelPosition[1] == column);
            return item == null ? null : item.DataColumnName;
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="datatableName">该属性废弃不用</param>
        /// <param name="dataColumnName">任一数据库字段名称列表，以逗号隔开</param>
        /// <returns></returns>
        public object GetValue(string datatableName, string dataColumnName)
        {
            // An empty table name, or a name equal to Setting.DataTableName ignoring case, reads
            // the column. Any other name returns null without looking anything up.
            return string.IsNullOrEmpty(datatableName) || string.Compare(this.Setting.DataTableName, datatableName, true) == 0 ? GetValue(dataColumnName) : null;
        }
        /// <summary>
        /// 初始化一张表表，该接口适用于多个主体时使用的table
        /// </summary>
        /// <param name="setting">无需设置int行列数量。具体每行每列的内容，添加Item集合中的Title/Columns属性</param>
        public void Init(JTableSettingItem setting)
        {
            // Setting is assigned before PreInit, because PreInit and ReanderFormat decide from
            // Setting.ReadOnly whether to install edit handlers and unlock cells.
            this.Setting = setting;
            // The TempFile entry is keyed by Sign. Key1 holds the mapping, Key3 the template bytes
            // used for non-Excel templates, and Key2 the empty table schema that ShowData clones.
            Mapping = JTableContext.Instance.TempFile[setting.Sign].Key1;
            //格式比较严格的表，如J1_1，用excel打开。
            if (Mapping.TemplatePath.EndsWith(".xls") || Mapping.TemplatePath.EndsWith(".xlsx"))
            {
                // The extension test is case-sensitive, so only lowercase .xls and .xlsx paths are
                // opened as Excel files. Every other path is loaded as XML from the cached bytes.
                this.OpenExcel(JTableContext.Instance.JTableSSXMLPath(Mapping.TemplatePath));
            }
            else
            {
                this.OpenXml(new MemoryStream(JTableContext.Instance.TempFile[setting.Sign].Key3));
            }
            // The order matters. PreInit needs the opened sheet, ReanderFormat needs the options
            // and protection from PreInit, and SetSpecialCellValue locks cells in the sheet built
            // before it.
            PreInit();
            this.ActiveSheet.Name = setting.Name;
            ReanderFormat();
            // Only this overload applies the per-form disabling rules, and it relies on Setting
            // being set above.
            SetSpecialCellValue();
        }
        /// <summary>
        /// 初始化一张表直接用表单模版初始化，该接口适用于单个主体时使用的table
        /// </summary>
        /// <param name="mapping"></param>
       public void Init(ModelJTableMapping mapping)
        {
            // This overload leaves Setting as it was. If Setting is null, PreInit attaches only
            // the EnterCell handler, so edits are not checked and formulas are stripped by
            // ReanderFormat.
            Mapping = mapping;
            //格式比较严格的表，如J1_1，用excel打开。
            if (Mapping.TemplatePath.EndsWith(".xls") || Mapping.TemplatePath.EndsWith(".xlsx"))
            {
                this.OpenExcel(JTableContext.Instance.JTableSSXMLPath(Mapping.TemplatePath));
            }
            else
            {
                // Unlike the other overload, the XML template is loaded from the resolved path
                // rather than from the cached bytes.
                this.OpenXml(JTableContext.Instance.JTableSSXMLPath(Mapping.TemplatePath));
            }
            PreInit();
            ReanderFormat();
        }
        /// <summary>
        /// 标注单个表格
        /// </summary>
        /// <param name="ZXXCFXXLB">专项扣除项目类别</param>
        /// <param name="GJCF">国籍成份</param>
        /// <param name="Reserved">保留字段，用于扩展；</param>
        /// <param name="fieldCells">DataTableName.ColumnName 如 Main_j_j.j_j_dwdm,</param>
        /// <returns></returns>
        public bool Mark(short ZXXCFXXLB,short GJCF, short Reserved,params string[] fieldCells)
        {
            // The method always returns true. Marking happens only when all three codes equal the
            // current Setting, so calls meant for another form are ignored.
            var ret = true;
            if (Setting.zxxcfxxlb == ZXXCFXXLB && Setting.gjcf == GJCF && Setting.Reserved == Reserved)
            {
                var markedCount = 0;
                foreach (var item in fieldCells)
                {
                    // Each entry may be "Table.Column" or just "Column". For example,
                    // "Main_j_j.j_j_dwdm" gives "j_j_dwdm". Parts after the second one are
                    // ignored.
                    string[] terms = item.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    string columnName = string.Empty;
                    if (terms.Length > 0)
                    {
                        if (terms.Length == 1)
                            columnName = terms[0];//列名
                        else
                            columnName = terms[1];//列名
                        if (DataColumnNameToCellDic.ContainsKey(columnName))
                        {
                            ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell> mapCl = DataColumnNameToCellDic[columnName];
                            if (mapCl != null && mapCl.TResult != null)
                            {
                                // The current ActualBackground is stored before painting the cell
                                // red, so that ClearMark can put it back.
                                MarkedCell.Add(new Unity.GenericKV<GrapeCity.Windows.SpreadSheet.Data.Cell, Brush>(mapCl.TResult, mapCl.TResult.ActualBackground));
                                mapCl.TResult.Background = new SolidColorBrush(Colors.Red);
                                // Only the first marked cell in this call becomes active and is
                                // scrolled into view, with its row at the top and its column at
                                // the right.
                                if (markedCount == 0)
                                {
                                    this.ActiveSheet.SetActiveCell(mapCl.TResult.Row.Index, mapCl.TResult.Column.Index);
                                    this.ShowRow(0, mapCl.TResult.Row.Index, VerticalPosition.Top);
                                    this.ShowColumn(0, mapCl.TResult.Column.Index, HorizontalPosition.Right);
                                    this.Invalidate();
                                }
                                markedCount++;
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// 填入表单数据后，需要刷新当前面板的格式时，调用此方法。
        /// 主要用于启用测试版，根据~RecordID是否有值，看该表是否有数据，如果没有数据编辑数据时，
        /// 已经打开了的页面，需要调用此方法进行格式化，不然JTable的格式不对
        /// </summary>
        public virtual void ReanderFormat()
        {
            // All three lookups are rebuilt from the mapping on each call. Each DataColumnName may
            // be registered only once among Read, ReadFormula and Write items, and each cell
            // position only once, or Dictionary.Add throws.
            DataCellListened.Clear();
            DataColumnNameToCellDic.Clear();
            CellTBR_FZR_LSFS_TBRQClickListened.Clear();
            var items = this.Mapping.Items;
            ModelJTableMappingItem item = null;
            for (int i = 0; i < items.Count; i++)
            {
                item = items[i];
                switch (item.DataOption)
                {
                    // Hidden items only get their Setting-derived value written into the cell.
                    // They are not registered, so GetValue, SetValue and AchieveData ignore them.
                    case ReadWriteOptions.Hide:
                        if (item.ExcelPosition == null)
                        {
                            continue;
                        }
                        GrapeCity.Windows.SpreadSheet.Data.Cell cellHide = this.ActiveSheet.Cells[item.ExcelPosition[0], item.ExcelPosition[1]];
                        if (cellHide == null)
                        {
                            continue;
                        }
                        SetSpreadSheetCellValue(item, cellHide);
                        break;
                    case ReadWriteOptions.Read:
                    case ReadWriteOptions.ReadFormula:
                        if (item.ExcelPosition == null)
                        {
                            // A Read item without a sheet position is still registered, with a
                            // null cell. GetValue and SetValue then fall back to row 0 of tempData
                            // for it.
                            this.DataColumnNameToCellDic.Add(item.DataColumnName, new ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>(item, null));
                            continue;
                        }
                        GrapeCity.Windows.SpreadSheet.Data.Cell cell = this.ActiveSheet.Cells[item.ExcelPosition[0], item.ExcelPosition[1]];

                        if (cell == null)
                        {
                            continue;
                        }

                        switch (item.DataColumnName)
                        {
                            case "tbr":
                            case "fzr":
                            case "lxfs":
                            case "tbrq":
                                // The tbr, fzr, lxfs and tbrq cells go into the reporter-info set
                                // instead of DataCellListened. Entering them raises the
                                // reporter-info event rather than CellEnterEvent.
                                this.CellTBR_FZR_LSFS_TBRQClickListened.Add(new int[] { cell.Row.Index, cell.Column.Index });
                                break;
                            default:
                                if (item.IsDataCell)
                                {
                                    this.DataCellListened.Add(new int[] { cell.Row.Index, cell.Column.Index }, item.DataColumnName);
                                }
                                break;
                        }
                        if (item.IsDataCell)
                        {
                            //暂时采用特殊列配置的方式来实现只读的数据保留两位。
                            if (Beldevo.Year_2020_Rep.JTableLibUnity.FenColumnConfigHelper.IsFenColumn(item.DataColumnName, Mapping.Sign))
                            {
                                cell.Formatter = new GrapeCity.Windows.SpreadSheet.Data.GeneralFormatter("#,##0.00");
                            }
                            else
                            {
                                cell.Formatter = new GrapeCity.Windows.SpreadSheet.Data.GeneralFormatter("#,##0");
                            }
                        }
                        // Registered before SetSpreadSheetCellValue fills any Setting-derived
                        // text, so lookups by this column name work from here on.
                        this.DataColumnNameToCellDic.Add(item.DataColumnName, new ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>(item, cell));
                        SetSpreadSheetCellValue(item, cell);
                        break;

                    // Write items without a sheet position are not registered at all, so SetValue
                    // and GetValue skip them silently.
                    case ReadWriteOptions.Write:
                        if (item.ExcelPosition != null)
                        {
                            GrapeCity.Windows.SpreadSheet.Data.Cell cellWrite = this.ActiveSheet.Cells[item.ExcelPosition[0], item.ExcelPosition[1]];

                            if (cellWrite != null)
                            {
                                if (Beldevo.Year_2020_Rep.JTableLibUnity.FenColumnConfigHelper.IsFenColumn(item.DataColumnName, Mapping.Sign))
                                {
                                    cellWrite.Formatter = new GrapeCity.Windows.SpreadSheet.Data.GeneralFormatter("#,##0.00");
                                }
                                else
                                {
                                    cellWrite.Formatter = new GrapeCity.Windows.SpreadSheet.Data.GeneralFormatter("#,##0");
                                }
                                this.DataColumnNameToCellDic.Add(item.DataColumnName, new ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>(item, cellWrite));

                                this.DataCellListened.Add(new int[] { cellWrite.Row.Index, cellWrite.Column.Index }, item.DataColumnName);

                                // A cell is unlocked only when the form is editable and the cell
                                // has no formula. Because PreInit protects the sheet, every other
                                // cell stays uneditable.
                                if (Setting != null && !Setting.ReadOnly && string.IsNullOrEmpty(cellWrite.Formula))
                                {
                                    cellWrite.Locked = false;
                                }
                            }
                        }
                        break;
                }
            }

            // On a read-only or unconfigured form, formulas are removed from all mapped cells so
            // the sheet no longer recomputes them.
            if (Setting == null || Setting.ReadOnly)
            {
                foreach (ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell> it in this.DataColumnNameToCellDic.Values)
                {
                    if (it.TResult != null && string.IsNullOrEmpty(it.TResult.Formula) == false)
                    {
                        it.TResult.Formula = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// 资源保存后，需要将值刷到表格界面上，而又不想重新初始化该面板（因为可能会影响用户体验和速度等等），调用此方法，将临时数据文件的值刷到表格上
        /// </summary>
        public void RenderData()
        {
            // Pushes row 0 of tempData into the sheet without reopening the template. Hidden items
            // are skipped, and Setting-derived cells keep what SetSpreadSheetCellValue writes.
            System.Data.DataRow dr = tempData.Rows[0];

            ModelJTableMappingItem item = null;
            for (int i = 0; i < this.Mapping.Items.Count; i++)
            {
                item = this.Mapping.Items[i];
                switch (item.DataOption)
                {
                    
                    case ReadWriteOptions.ReadFormula:
                    case ReadWriteOptions.Read:
                        switch (item.DataColumnName)
                        {
                            // Before display, these fixed columns in the row are overwritten from
                            // Setting or from JTableContext.DataState. The sheet and any later
                            // AchieveData therefore carry the current context values, not the
                            // stored ones.
                            case "dwdm":
                                dr["dwdm"] = this.Setting.DWDM;
                                break;
                            case "dqdm":
                                dr["dqdm"] = this.Setting.DQDM;
                                break;
                            case "lsgxdm":
                                dr["lsgxdm"] = this.Setting.LSGXDM;
                                break;
                            case "xxlbdm":
                                dr["xxlbdm"] = this.Setting.XXLBDM;
                                break;
                            case "cxfldm":
                                dr["cxfldm"] = this.Setting.CXFLDM;
                                break;
                            case "zxxcfxxlb":
                                dr["zxxcfxxlb"] = this.Setting.zxxcfxxlb;
                                break;
                            case "gjcf":
                                dr["gjcf"] = this.Setting.gjcf;
                                break;
                            case "reserved":
                                dr["reserved"] = this.Setting.Reserved;
                                break;
                            case "sourcedqdm":
                                dr["sourcedqdm"] = this.Setting.SourceDQDM;
                                break;
                            case "sourcelsgxdm":
                                dr["sourcelsgxdm"] = this.Setting.SourceLSGXDM;
                                break;
                            case "tbr":
                                dr["tbr"] = JTableContext.Instance.DataState.TBR;
                                break;
                            case "fzr":
                                dr["fzr"] = JTableContext.Instance.DataState.FZR;
                                break;
                            case "lxfs":
                                dr["lxfs"] = JTableContext.Instance.DataState.TEL;
                                break;
                            case "bzsm":
                                dr["bzsm"] = this.Setting.BZSM;
                                break;
                            case "tbrq":
                                dr["tbrq"] = JTableContext.Instance.DataState.UpdateTime.ToString("yyyy-MM-dd");
                                break;
                        }
                        // This step keeps the larger of the stored value and Setting.JGS, in both
                        // places. For example, stored "12" with Setting.JGS 10 raises Setting.JGS
                        // to 12, while stored "8" is replaced by 10. The check repeats for each
                        // Read item, but after the first one nothing changes.
                        if (!string.IsNullOrEmpty(Mapping.JGSCell) && this.Setting.JGS >= 0)
                        {
                            if (dr.Table.Columns.Contains(Mapping.JGSCell) == true
                                && dr[Mapping.JGSCell] != null
                                && dr[Mapping.JGSCell] != System.DBNull.Value)
                            {
                                int value = 0;
                                string jgsText = dr[Mapping.JGSCell].ToString();
                                if (int.TryParse(jgsText, out value))
                                {
                                    if (value > this.Setting.JGS)
                                    {
                                        this.Setting.JGS = value;
                                    }
                                }
                            }
                            dr[Mapping.JGSCell] = this.Setting.JGS;
                        }
                        // SetValue applies the Rate division and skips cells that
                        // SetSpreadSheetCellValue fills itself.
                        this.SetValue(item.DataColumnName, dr[item.DataColumnName]);
                        break;

                    case ReadWriteOptions.Write:
                          // Write items are shown as stored, apart from the Rate division inside
                          // SetValue.
                          this.SetValue(item.DataColumnName, dr[item.DataColumnName]);
                          break;
                }
            }
        }

        /// <summary>
        /// 在不重新改变数据集需求的情况下，重新刷新界面上的值，用于打开批量返回的界面时不用读取数据库再赋值。
        /// 主要针对多行数据，设置切换行的时候使用。
        /// </summary>
        public void RerenderDataToView()
        {
            // Does nothing before ShowData has supplied a table, so it is safe to call on a
            // control that was never filled.
            if (tempData != null)
            {
                this.RenderData();
            }
        }

        /// <summary>
        /// 移动到第一格
        /// </summary>
        public void ResetActiveCell()
        {
            this.ActiveSheet.SetActiveCell(0, 0);
        }
        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="datatableName">该属性废弃不用</param>
        /// <param name="dataColumnName">任一数据库字段名称列表</param>
        /// <param name="value">值</param>
        public void SetValue(string datatableName, string dataColumnName, object value)
        {
            // Uses the same table-name rule as GetValue. A name that does not match means the
            // value is dropped without notice.
            if (string.IsNullOrEmpty(datatableName) || string.Compare(Setting.DataTableName, datatableName, true) == 0)
            {
                this.SetValue(dataColumnName, value);
            }
        }
        /// <summary>
        /// 传多个table进来，将多个table根据某列的最大值进行初始化
        /// </summary>
        /// <param name="datas"></param>
        public void ShowData(params System.Data.DataTable[] datas)
        {
            // There are three cases. No tables gives a fresh one-row table, several tables give
            // the one with the largest key value, and one table is used as passed, by reference.
            if (datas == null || (datas != null && datas.Length == 0))
            {
                // Clone copies only the schema of the cached template table. One empty row is
                // added and RecordID set to 0, because every reader here expects a row 0.
                tempData = JTableContext.Instance.TempFile[Setting.Sign].Key2.Clone();
                tempData.Rows.Add(tempData.NewRow());
                tempData.SetRow(0, "RecordID", 0);
            }
            else if (datas.Length > 1)
            {
                // The key item is the one at original position (2,1) for j1_1 and j2_1, and at
                // (1,1) for all other forms.
                ModelJTableMappingItem mapperItem = null;
                if (Mapping.Sign == "j1_1") { mapperItem = Mapping.Items.Find(itor => itor.OrgPosition != null && itor.OrgPosition[0] == 2 && itor.OrgPosition[1] == 1); }
                else if (Mapping.Sign == "j2_1") { mapperItem = Mapping.Items.Find(itor => itor.OrgPosition != null && itor.OrgPosition[0] == 2 && itor.OrgPosition[1] == 1); }
                else
                    mapperItem = Mapping.Items.Find(itor => itor.OrgPosition != null && itor.OrgPosition[0] == 1 && itor.OrgPosition[1] == 1);

                int index = 0;
                double maxValue = 0;
                // Only a value strictly greater than the current maximum replaces it, so ties keep
                // the earlier table. If no value exceeds 0, index 0 is used. For example, key
                // values 5, 9, 9 select index 1.
                for (int i = 0; i < datas.Length; i++)
                {
                    if (datas[i].Achieve<double>(0, mapperItem.DataColumnName) > maxValue)
                    {
                        maxValue = datas[i].Achieve<double>(0, mapperItem.DataColumnName);
                        index = i;
                    }
                }
              
                tempData = datas[index];
            }
            else
            {
                tempData = datas[0];
            }
            System.Diagnostics.Trace.WriteLine(this.Setting.Name + this.Setting.LSGX + "tempdate:" + tempData);
            // Rendering right after the table is chosen is the only place where ShowData updates
            // the sheet.
            RenderData();
        }
        /// <summary>
        /// 找到下一个标注格子
        /// </summary>
        /// <returns>是否还存在下一个标注格子</returns>
        public bool ShowNextMarkCell()
        {
            // Ends any open edit first, so the value being typed is committed before focus moves.
            this.View.StopCellEditing(false);
            if (MarkedCell.Count == 0)
            {
                return false;
            }
            
            const int firstColumn = 0;
            var lastRow = this.ActiveSheet.ActiveRowIndex;
            var column = this.ActiveSheet.ActiveColumnIndex;
            var row = lastRow;
            bool isExist = false;
            // The search starts just right of the active cell and moves left to right, row by row,
            // down the sheet. For example, from (3,5) it checks (3,6) to the row's end, then (4,0)
            // onward.
            column++;
            do
            {
                while (!isExist && column < this.ActiveSheet.ColumnCount)
                {
                    // The target must be both a mapped cell and one recorded in MarkedCell. It is
                    // activated and centered, and the search stops.
                    if (Mapping.Items.Exists(item => item.ExcelPosition != null && item.ExcelPosition[0] == row && item.ExcelPosition[1] == column)
                        && MarkedCell.Exists(e => e.Key1.Row.Index == row && e.Key1.Column.Index == column))
                    {
                        this.ActiveSheet.SetActiveCell(row, column);
                        this.ShowActiveCell(VerticalPosition.Center, HorizontalPosition.Center);
                        isExist = true;
                        break;
                    }

                    column++;        
                }

                column = firstColumn;

                row++;
                // The search does not wrap. Reaching the last row ends it, and false is returned
                // even if marks exist above the start.
                if (row == this.ActiveSheet.RowCount)
                {
                    break;
                }
            } while (!isExist && row < this.ActiveSheet.RowCount);
            return isExist;
        }
        /// <summary>
        /// 设置不可编辑单元格
        /// </summary>
        /// <param name="columnName"></param>
        private void SetCellDisabled(string columnName)
        {
            // The item is found by its Sign, not by DataColumnName, and the cell is read from its
            // ExcelPosition.
            ModelJTableMappingItem item = this.Mapping.Items.Find(e => e.Sign == columnName);
            GrapeCity.Windows.SpreadSheet.Data.Cell cell = this.ActiveSheet.Cells[item.ExcelPosition[0], item.ExcelPosition[1]];
            // The gray fill is used only when the template gave the cell no explicit background,
            // so template colors stay. Locking takes effect because PreInit protects the sheet.
            if (cell.Background == null)
            {
                cell.Background = new SolidColorBrush(Color.FromArgb(255, 192, 192, 192));
            }
            cell.Locked = true;
        }
        /// <summary>
        /// 设置只读
        /// </summary>
        private void SetSpecialCellValue()
        {
            // These code lists drive the per-form rules below. Each rule is chosen by Setting.Sign
            // and then by Setting's codes.
            List<int> threeTestLSGX = new List<int> { 11, 12, 21, 22 };
            List<int> threeTestXXLBDM = new List<int> { 413, 414, 61, 711, 712, 713, 714, 72 };
                      
            // On j1_2, the cell is locked whenever LSGXDM is not in the first list.
            if (Setting.Sign == "j1_2" && !threeTestLSGX.Contains(Setting.LSGXDM))
            {
                SetCellDisabled("j_bnsr_fczzxz");
            }

            if (Setting.Sign == "j1_3" && !threeTestLSGX.Contains(Setting.LSGXDM))
            {
                SetCellDisabled("j_fczzxz_zj");
                SetCellDisabled("j_fczzxz_syxjfzc");
                SetCellDisabled("j_fczzxz_zbxzc");
                SetCellDisabled("j_fczzxz_fwjzwgj");
                SetCellDisabled("j_fczzxz_bgsbgz");
                SetCellDisabled("j_fczzxz_zysbgz");
                SetCellDisabled("j_fczzxz_dxxs");
                SetCellDisabled("j_fczzxz_xxwl");
                SetCellDisabled("j_fczzxz_gwycgz");
                SetCellDisabled("j_fczzxz_qtjtgjgz");
                SetCellDisabled("j_fczzxz_wwhclpgz");
                SetCellDisabled("j_fczzxz_wxzcgz");
                SetCellDisabled("j_fczzxz_qtzbxzc");
                SetCellDisabled("j_fczzxz_tsgz");
                SetCellDisabled("j_fczzxz_nmysjzjy");
                SetCellDisabled("j_fczzxz_syxxmzc");
                SetCellDisabled("j_fczzxz_syxzbxzc");
                SetCellDisabled("j_fczzxz_syxfwjzwgj");
                SetCellDisabled("j_fczzxz_syxbgsbgz");
                SetCellDisabled("j_fczzxz_syxzysbgz");
                SetCellDisabled("j_fczzxz_syxdxxs");
                SetCellDisabled("j_fczzxz_syxxxwl");
                SetCellDisabled("j_fczzxz_syxgwycgz");
                SetCellDisabled("j_fczzxz_syxqtjtgjgz");
                SetCellDisabled("j_fczzxz_syxwwhclpgz");
                SetCellDisabled("j_fczzxz_syxwxzcgz");
                SetCellDisabled("j_fczzxz_syxqtzbxzc");
                SetCellDisabled("j_fczzxz_syxtsgz");
            }

            // The DWDM test ignores case through ToUpper, so a code ending in "x" or "X" locks the
            // j1_5 expense cells.
            if (Setting.Sign == "j1_5" && !string.IsNullOrEmpty(this.Setting.DWDM) && this.Setting.DWDM.ToUpper().EndsWith("X"))
            {
                SetCellDisabled("j_hj_zcczfy");
                SetCellDisabled("j_hj_sjsjfy");
                SetCellDisabled("j_hj_dfsdwbzfy");
                SetCellDisabled("j_hj_sdsfy");
                SetCellDisabled("j_hj_qtfy");

                SetCellDisabled("j_gzfl_jyfy");
                SetCellDisabled("j_wpjzg_jyfy");
                SetCellDisabled("j_dgrhjtbz_jyfy");
                SetCellDisabled("j_ltx_jyfy");
                SetCellDisabled("j_jzxj_jyfy");
                SetCellDisabled("j_sphfw_jyfy");

                SetCellDisabled("j_gdzczj_jyufy");
                SetCellDisabled("j_gdzczj_kyfy");
                SetCellDisabled("j_gdzczj_xzglfy");
                SetCellDisabled("j_gdzczj_hqbzfy");
                SetCellDisabled("j_gdzczj_dwtyfdqtglfy");
                SetCellDisabled("j_gdzczj_jyfy");

                SetCellDisabled("j_wxzctx_jyufy");
                SetCellDisabled("j_wxzctx_kyfy");
                SetCellDisabled("j_wxzctx_xzglfy");
                SetCellDisabled("j_wxzctx_hqbzfy");
                SetCellDisabled("j_wxzctx_dwtyfdqtglfy");
                SetCellDisabled("j_wxzctx_jyfy");

                SetCellDisabled("j_jtzyjj_jyufy");
                SetCellDisabled("j_jtzyjj_kyfy");
                SetCellDisabled("j_jtzyjj_xzglfy");
                SetCellDisabled("j_jtzyjj_hqbzfy");
                SetCellDisabled("j_jtzyjj_dwtyfdqtglfy");
                SetCellDisabled("j_jtzyjj_jyfy");
            }
            // On j2_1, zxxcfxxlb 412 and 414 each lock one group of six cells, 415 locks nothing,
            // and any other value locks all eighteen.
            if (Setting.Sign == "j2_1")
            {
                if (Setting.zxxcfxxlb == 412)
                {
                    SetCellDisabled("j_sl_ncxx");
                    SetCellDisabled("j_sl_ncxxsbjd");
                    SetCellDisabled("j_sl_ncxxjsxs");

                    SetCellDisabled("j_sl_nmxx");
                    SetCellDisabled("j_sl_nmxxsbjd");
                    SetCellDisabled("j_sl_nmxxjsxs");
                }
                else if (Setting.zxxcfxxlb == 414)
                {
                    SetCellDisabled("j_sl_ncgz");
                    SetCellDisabled("j_sl_ncgzsbjd");
                    SetCellDisabled("j_sl_ncgzjsxs");

                    SetCellDisabled("j_sl_nmgz");
                    SetCellDisabled("j_sl_nmgzsbjd");
                    SetCellDisabled("j_sl_nmgzjsxs");
                }
                else if (Setting.zxxcfxxlb != 412 && Setting.zxxcfxxlb != 414 && Setting.zxxcfxxlb != 415)
                {
                    SetCellDisabled("j_sl_ncgz");
                    SetCellDisabled("j_sl_nccz");
                    SetCellDisabled("j_sl_ncxx");
                    SetCellDisabled("j_sl_ncgzsbjd");
                    SetCellDisabled("j_sl_ncczsbjd");
                    SetCellDisabled("j_sl_ncxxsbjd");
                    SetCellDisabled("j_sl_ncgzjsxs");
                    SetCellDisabled("j_sl_ncczjsxs");
                    SetCellDisabled("j_sl_ncxxjsxs");

                    SetCellDisabled("j_sl_nmgz");
                    SetCellDisabled("j_sl_nmcz");
                    SetCellDisabled("j_sl_nmxx");
                    SetCellDisabled("j_sl_nmgzsbjd");
                    SetCellDisabled("j_sl_nmczsbjd");
                    SetCellDisabled("j_sl_nmxxsbjd");
                    SetCellDisabled("j_sl_nmgzjsxs");
                    SetCellDisabled("j_sl_nmczjsxs");
                    SetCellDisabled("j_sl_nmxxjsxs");
                }
            }
            if (Setting.Sign == "j2_2")
            {
                // The first pair stays editable only when XXLBDM is 8 and LSGXDM is in the first
                // list. Either condition failing locks both cells.
                if (Setting.XXLBDM!=8 || !threeTestLSGX.Contains(Setting.LSGXDM))
                {
                    SetCellDisabled("j_bnsr_gbyeybyf");
                    SetCellDisabled("j_bnsr_gbyeyzsf");
                }
                // The cell is editable only when LSGXDM is in the first list and XXLBDM is not in
                // the second. For example, LSGXDM 11 with XXLBDM 413 locks it, and 11 with 8
                // leaves it open.
                if (!threeTestLSGX.Contains(Setting.LSGXDM)||
                    (threeTestLSGX.Contains(Setting.LSGXDM)&&threeTestXXLBDM.Contains(Setting.XXLBDM)))
                {
                    SetCellDisabled("j_bnsr_fczzxz");
                }
            }
            if (Setting.Sign == "j2_3")
            {
                if (!threeTestLSGX.Contains(Setting.LSGXDM) ||
                    (threeTestLSGX.Contains(Setting.LSGXDM) && threeTestXXLBDM.Contains(Setting.XXLBDM)))
                {
                    SetCellDisabled("j_fczzxz_zj");
                    SetCellDisabled("j_fczzxz_syxjfzc");
                    SetCellDisabled("j_fczzxz_zbxzc");
                    SetCellDisabled("j_fczzxz_fwjzwgj");
                    SetCellDisabled("j_fczzxz_bgsbgz");
                    SetCellDisabled("j_fczzxz_zysbgz");
                    SetCellDisabled("j_fczzxz_dxxs");
                    SetCellDisabled("j_fczzxz_xxwl");
                    SetCellDisabled("j_fczzxz_gwycgz");
                    SetCellDisabled("j_fczzxz_qtjtgjgz");
                    SetCellDisabled("j_fczzxz_wwhclpgz");
                    SetCellDisabled("j_fczzxz_wxzcgz");
                    SetCellDisabled("j_fczzxz_qtzbxzc");
                    SetCellDisabled("j_fczzxz_tsgz");
                    SetCellDisabled("j_fczzxz_nmysjzjy");
                    SetCellDisabled("j_fczzxz_syxxmzc");
                    SetCellDisabled("j_fczzxz_syxzbxzc");
                    SetCellDisabled("j_fczzxz_syxfwjzwgj");
                    SetCellDisabled("j_fczzxz_syxbgsbgz");
                    SetCellDisabled("j_fczzxz_syxzysbgz");
                    SetCellDisabled("j_fczzxz_syxdxxs");
                    SetCellDisabled("j_fczzxz_syxxxwl");
                    SetCellDisabled("j_fczzxz_syxgwycgz");
                    SetCellDisabled("j_fczzxz_syxqtjtgjgz");
                    SetCellDisabled("j_fczzxz_syxwwhclpgz");
                    SetCellDisabled("j_fczzxz_syxwxzcgz");
                    SetCellDisabled("j_fczzxz_syxqtzbxzc");
                    SetCellDisabled("j_fczzxz_syxtsgz");
                }
            }

            if (Setting.Sign == "j2_4" )
            {
                if (!string.IsNullOrEmpty(this.Setting.DWDM) && this.Setting.DWDM.ToUpper().EndsWith("X"))
                {
                    SetCellDisabled("j_hj_jyfy");
                    SetCellDisabled("j_hj_zcczfy");
                    SetCellDisabled("j_hj_sjsjfy");
                    SetCellDisabled("j_hj_dfsdwbzfy");
                    SetCellDisabled("j_hj_sdsfy");
                    SetCellDisabled("j_hj_qtfy");

                    SetCellDisabled("j_gzfl_jyfy");
                    SetCellDisabled("j_wpjzg_jyfy");
                    SetCellDisabled("j_dgrhjtbz_jyfy");
                    SetCellDisabled("j_ltx_jyfy");
                    SetCellDisabled("j_jzxj_jyfy");
                    SetCellDisabled("j_sphfw_jyfy");

                    SetCellDisabled("j_gdzczj_ywhdfy");
                    SetCellDisabled("j_gdzczj_dwglfy");
                    SetCellDisabled("j_gdzczj_jyfy");

                    SetCellDisabled("j_wxzctx_ywhdfy");
                    SetCellDisabled("j_wxzctx_dwglfy");
                    SetCellDisabled("j_wxzctx_jyfy");

                    SetCellDisabled("j_jtzyjj_ywhdfy");
                    SetCellDisabled("j_jtzyjj_dwglfy");
                    SetCellDisabled("j_jtzyjj_jyfy");
                }
                // On j2_4, any XXLBDM other than 91 locks only j_ltx_ywhdfy, while 91 locks the
                // whole dwglfy group instead.
                if (Setting.XXLBDM!=91)
                {
                    SetCellDisabled("j_ltx_ywhdfy");
                }
                else
                {
                    SetCellDisabled("j_hj_dwglfy");
                    SetCellDisabled("j_gzfl_dwglfy");
                    SetCellDisabled("j_wpjzg_dwglfy");
                    SetCellDisabled("j_dgrhjtbz_dwglfy");
                    SetCellDisabled("j_ltx_dwglfy");
                    SetCellDisabled("j_sphfw_dwglfy");
                    SetCellDisabled("j_gdzczj_dwglfy");
                    SetCellDisabled("j_wxzctx_dwglfy");
                    SetCellDisabled("j_jtzyjj_dwglfy");
                    
                }
            }
            if (Setting.Sign == "j2_7")
            {
                // The code is compared as text, so only the exact values 91, 92 and 941 lock the
                // listed j2_7 cells.
                switch (Setting.XXLBDM.ToString())
                {
                    case"91":
                    case"92":
                    case"941":
                        SetCellDisabled("j_sl_zdmj");
                        SetCellDisabled("j_sl_ydcdmj");
                        SetCellDisabled("j_sl_xyzqc");
                        SetCellDisabled("j_sl_nmfwjzmj");
                        SetCellDisabled("j_sl_cqfwjzmj");
                        SetCellDisabled("j_sl_fcqfwjzmj");
                        SetCellDisabled("j_sl_wxzjfwjzmj");
                        SetCellDisabled("j_sl_nmjxjfzyfjzmj");
                        SetCellDisabled("j_sl_cqjxjfzyfjzmj");
                        SetCellDisabled("j_sl_fcqjxjfzyfjzmj");
                        SetCellDisabled("j_sl_wldmtjs");
                        SetCellDisabled("j_sl_ts");
                        SetCellDisabled("j_sl_jsj");
                        SetCellDisabled("j_sl_jxyjsj");
                        SetCellDisabled("j_sl_zl");
                        break;
              
                }
            }
        }

        /// <summary>
        /// 设置单元格校验规则
        /// </summary>
        /// <param name="columnName"></param>
        private void SetCellValidator(string columnName)
        {
            // Finds the item by Sign, like SetCellDisabled, and replaces the cell's validator.
            ModelJTableMappingItem item = this.Mapping.Items.Find(e => e.Sign == columnName);
            GrapeCity.Windows.SpreadSheet.Data.Cell cell = this.ActiveSheet.Cells[item.ExcelPosition[0], item.ExcelPosition[1]];
            string inputMessage = string.Format("输入小于等于机构数{0}的整数", Setting.Reserved2);
            string inputTitle = string.Empty;
            // Any existing prompt title and message are kept, so the default message built from
            // Reserved2 is used only when the cell had no validator before.
            if (cell.DataValidator != null)
            {
                inputTitle = cell.DataValidator.InputTitle;
                inputMessage = cell.DataValidator.InputMessage;
            }
            // The error style is Stop, so JTableBase_ValidationError runs on a bad entry and
            // discards it.
            GrapeCity.Windows.SpreadSheet.Data.DataValidator dataValidator = DataValidator.CreateNumberValidator(ComparisonOperator.NotBetween, 0, Setting.Reserved2, true);
            dataValidator.ErrorMessage = string.Format("只能输入小于等于机构数{0}的整数", Setting.Reserved2);
            dataValidator.ErrorStyle = ErrorStyle.Stop;
            dataValidator.ErrorTitle = "警告";
            dataValidator.InputMessage = inputMessage;
            dataValidator.InputTitle = inputTitle;
            dataValidator.ShowErrorMessage = true;
            dataValidator.ShowInputMessage = true;
            cell.DataValidator = dataValidator;
        }

        public bool IsAllZero
        {
            get
            {
                // True only when every listed column of this table sums to exactly 0.
                return IsJ1J2TableZero();
            }
        }

        /// <summary>
        /// ValueChaged sets this to true. Nothing in this class sets it back to false.
        /// </summary>
        public bool IsDirty { get; set; }

        public bool IsJ1J2TableZero()
        {
            double total = 0;
            // Each table name has its own list of key columns. Values come from GetDoubleValue, so
            // columns that are missing or empty count as 0.
            switch (this.Setting.DataTableName)
            {
                case "j1_1":
                    total = GetDoubleValue("j_sl_nczzjzg") + GetDoubleValue("j_sl_nmzzjzg")
                        + GetDoubleValue("j_sl_nmbzpyry") + GetDoubleValue("j_sl_nmltxry")
                        + GetDoubleValue("j_sl_ncxss") + GetDoubleValue("j_sl_nmxss")
                        + GetDoubleValue("j_sl_nmcqjzmj") + GetDoubleValue("j_sl_nmfcqjzmj")
                        + GetDoubleValue("j_sl_nmwfmj") + GetDoubleValue("j_sl_ts")
                        + GetDoubleValue("j_sl_nmgdzcyz") + GetDoubleValue("j_sl_gdzcljzj")
                        + GetDoubleValue("j_sl_wxzcyz") + GetDoubleValue("j_sl_wxzcljtx")
                        + GetDoubleValue("j_sl_nczhxss") + GetDoubleValue("j_sl_nmzhxss")
                        + GetDoubleValue("j_sl_nmptgzkzxss");
                    break;
                case "j1_2":
                    total = GetDoubleValue("j_bnsr_zj") 
                        + GetDoubleValue("j_bnsr_ybggysjbjszjf") + GetDoubleValue("j_bnsr_bnsjsqxf")
                        + GetDoubleValue("j_bnsr_bnsjsqzsf") + GetDoubleValue("j_bnsr_bnsjsqpxf")
                        + GetDoubleValue("j_bnsr_bnsjgkk") + GetDoubleValue("j_bnsr_bnsjjsjzsr")
                        + GetDoubleValue("j_bnsr_ftjgbkyjgkyjf") + GetDoubleValue("j_bnsr_jyjjbncshdjf");
                    break;
                case "j1_2f":
                    total = GetDoubleValue("j_bnsr_zj");
                    break;
                case "j1_3":
                    total = GetDoubleValue("j_hj_zj") + GetDoubleValue("j_hj_nmysjzjy")
                        + GetDoubleValue("j_hj_syxxmzc");
                    break;
                case "j1_3f":
                    total = GetDoubleValue("j_fczbz_zj") + GetDoubleValue("j_fczbz_nmysjzjy")
                        + GetDoubleValue("j_fczbz_syxxmzc");
                    break;
                case "j1_4":
                    total = GetDoubleValue("j_j_bnsr") + GetDoubleValue("j_j_bnzc")
                        + GetDoubleValue("j_j_ljjzjy");
                    break;
                case "j1_5":
                    total = GetDoubleValue("j_hj_bnfy");
                    break;
                case "j1_6":
                    total = GetDoubleValue("j_zj_zwzjly") + GetDoubleValue("j_zj_zwzjyt")
                        + GetDoubleValue("j_zj_bnhbfx");
                    break;
                case "j1_7":
                    total = GetDoubleValue("j_nc_zchj") + GetDoubleValue("j_nc_fzhj")
                        + GetDoubleValue("j_hj_zchj") + GetDoubleValue("j_hj_fzhj")
                        + GetDoubleValue("j_czzcz_zchj") + GetDoubleValue("j_ssje_zcsyhj");
                    break;
                case "j1_8":
                    total = GetDoubleValue("j_sl_zdmj") + GetDoubleValue("j_sl_xsjzmj")
                               + GetDoubleValue("j_sl_wdwjymj") + GetDoubleValue("j_sl_xzmj")
                               + GetDoubleValue("j_sl_ts") + GetDoubleValue("j_sl_jsj")
                               + GetDoubleValue("j_sl_js") + GetDoubleValue("j_sl_xyzqc")
                               + GetDoubleValue("j_sl_jlxyw") + GetDoubleValue("j_sl_jrhlw")
                               + GetDoubleValue("j_sl_zl");
                    break;
                case "j2_1":
                    total = GetDoubleValue("j_sl_nczzjzg") + GetDoubleValue("j_sl_nmzzjzg")
                        + GetDoubleValue("j_sl_nmbzwry") + GetDoubleValue("j_sl_nmltxry")
                        + GetDoubleValue("j_sl_ncxss") + GetDoubleValue("j_sl_ncsbjd")
                        + GetDoubleValue("j_sl_ncjsxs") + GetDoubleValue("j_sl_nmxss")
                        + GetDoubleValue("j_sl_nmsbjd") + GetDoubleValue("j_sl_nmjsxs")
                        + GetDoubleValue("j_sl_nmcqjzmj") + GetDoubleValue("j_sl_nmfcqjzmj")
                        + GetDoubleValue("j_sl_nmwfmj") + GetDoubleValue("j_sl_nmqnmj")
                        + GetDoubleValue("j_sl_ts") + GetDoubleValue("j_sl_nmgdzcyz")
                        + GetDoubleValue("j_sl_gdzcljzj") + GetDoubleValue("j_sl_wxzcyz")
                        + GetDoubleValue("j_sl_wxzcljtx") + GetDoubleValue("j_sl_ffqrzxlxsrs")
                        + GetDoubleValue("j_sl_fdqpxrs");
                    break;
                case "j2_2":
                    total = GetDoubleValue("j_bnsr_zj") + GetDoubleValue("j_bnsr_ybggysjbjszjf") 
                        + GetDoubleValue("j_bnsr_bnsjsqbjf") + GetDoubleValue("j_bnsr_bnsjsqzsf")
                        + GetDoubleValue("j_bnsr_bnsjgkk") + GetDoubleValue("j_bnsr_bnsjjsjz")
                        + GetDoubleValue("j_bnsr_czapgyjf") + GetDoubleValue("j_bnsr_czapsbjf")
                        + GetDoubleValue("j_bnsr_czapjssgy") + GetDoubleValue("j_bnsr_czapqnjf")
                        + GetDoubleValue("j_bnsr_jyjjbncshdjf");
                    break;
                case "j2_2f":
                    total = GetDoubleValue("j_bnsr_zj");
                    break;
                case "j2_3":
                    total = GetDoubleValue("j_hj_zj") + GetDoubleValue("j_hj_nmysjzjy")
                        + GetDoubleValue("j_hj_syxxmzc");
                    break;
                case "j2_3f":
                    total = GetDoubleValue("j_fczbz_zj") + GetDoubleValue("j_fczbz_nmysjzjy")
                        + GetDoubleValue("j_fczbz_syxxmzc");
                    break;
                case "j2_4":
                    total = GetDoubleValue("j_hj_bnfy");
                    break;
                case "j2_5":
                    total = GetDoubleValue("j_zj_zwzjly") + GetDoubleValue("j_zj_zwzjyt")
                        + GetDoubleValue("j_zj_bnhbfx");
                    break;
                case "j2_6":
                    total = GetDoubleValue("j_nc_jzchj") + GetDoubleValue("j_hj_jzchj")
                        + GetDoubleValue("j_czzcz_zchj") + GetDoubleValue("j_ssje_zcsyhj");
                    break;
                case "j2_7":
                    total = GetDoubleValue("j_sl_zdmj") + GetDoubleValue("j_sl_xsjzmj")
                          + GetDoubleValue("j_sl_wdwjymj") + GetDoubleValue("j_sl_xzmj")
                          + GetDoubleValue("j_sl_ts") + GetDoubleValue("j_sl_jsj")
                          + GetDoubleValue("j_sl_js") + GetDoubleValue("j_sl_xyzqc")
                          + GetDoubleValue("j_sl_tyydcdbqk") + GetDoubleValue("j_sl_tyqxdbqk")
                          + GetDoubleValue("j_sl_yyqcdbqk") + GetDoubleValue("j_sl_msqcdbqk")
                          + GetDoubleValue("j_sl_jlxyw") + GetDoubleValue("j_sl_jrhlw")
                          + GetDoubleValue("j_sl_zl");

                    break;
                // An unknown table gets a total of 1, so such forms never report themselves as all
                // zero.
                default:
                    total = 1;
                    break;
            }
            return total == 0;
        }

        #endregion

        #region 控件单元格改变触发事件

        /// <summary>
        /// 单元格值改变时
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        protected virtual void ValueChaged(int row,int column)
        {
            // Any value change marks the form dirty, even on cells that are not mapped.
            this.IsDirty = true;
            // Only mapped data cells that are not formula-driven are checked. Cells with a formula
            // are not corrected, but they still raise the change event below.
            ModelJTableMappingItem item = Mapping.Items.Find(itateror => itateror.ExcelPosition != null && itateror.ExcelPosition[0] == row && itateror.ExcelPosition[1] == column);
            if (item != null && item.IsDataCell && item.DataOption != ReadWriteOptions.ReadFormula)
            {
                GrapeCity.Windows.SpreadSheet.Data.Cell cell = this.ActiveSheet.Cells[row, column];
                //公式保护的单元格不校验
                if (string.IsNullOrEmpty(cell.Formula))
                {
                    // A cleared cell (null value) is set back to 0 in the else branch, so data
                    // cells never stay empty.
                    if (cell.Value != null)
                    {
                        string value = cell.Value.ToString().Trim();
                        // Anything other than digits with an optional decimal part becomes 0. For
                        // example, "-3", "1,000" and "abc" are all reset.
                        if (ValueFloatRegex.IsMatch(value) == false)
                        {
                            // Events are suspended around the write so that the correction does
                            // not raise CellChanged and run this method again.
                            this.SuspendEvent();
                            cell.Value = 0;
                            this.ResumeEvent();
                        }
                        else if (Beldevo.Year_2020_Rep.JTableLibUnity.FenColumnConfigHelper.IsFenColumn(item.DataColumnName, Mapping.Sign) == true)
                        {
                            // Fen columns keep up to two decimals. Longer values are rounded away
                            // from zero, so 3.125 becomes 3.13.
                            if (ValueFloat2Regex.IsMatch(value) == false)
                            {
                                double valueCell = 0;
                                if (double.TryParse(value, out valueCell))
                                {
                                    double r = Math.Round((valueCell), 2, MidpointRounding.AwayFromZero);
                                    this.SuspendEvent();
                                    cell.Value = r;
                                    this.ResumeEvent();
                                }
                            }
                        }
                        else
                        {
                            double valueCell = 0;
                            if (double.TryParse(value, out valueCell))
                            {
                                // All other columns round to a whole number away from zero, so 2.5
                                // becomes 3 and 7.49 becomes 7.
                                double r = Math.Round(valueCell, MidpointRounding.AwayFromZero);
                                this.SuspendEvent();
                                cell.Value = r;
                                this.ResumeEvent();
                            }
                        }
                    }
                    else
                    {
                        this.SuspendEvent();
                        cell.Value = 0;
                        this.ResumeEvent();
                    }
                }


                // The event is raised only on editable forms whose table has an entry in the
                // monitor dictionary, and only when someone is subscribed.
                if (!Setting.ReadOnly
                        && JTableContext.Instance.JTableCellMonitorDic.ContainsKey(Setting.DataTableName)
                        && JTableCellValueChangedHandler != null)
                {
                    // actionType is the configured value for monitored columns and null otherwise.
                    // The value passed is the cell value after the corrections above.
                    bool isMonitored = JTableContext.Instance.JTableCellMonitorDic[Setting.DataTableName].ContainsKey(item.DataColumnName);
                    object actionType = null;
                    if (isMonitored)
                    {
                        actionType = JTableContext.Instance.JTableCellMonitorDic[Setting.DataTableName][item.DataColumnName];
                    }
                    JTableCellValueChangedHandler(this, new JTableCellValueChanged(this,
                                                 Setting, item, cell.Value,
                                                 isMonitored,
                                                 actionType));
                }
            }
        }
        #endregion

        #region 控件的控件点击事件回调，如果要该JTable的一些功能，调用其方法

        /// <summary>
        /// 单元格事件
        /// </summary>
        public event Action<object, CellEventArgs> CellEnterEvent;
        #endregion

        #region Gcspreadsheet私有改写方法

        /// <summary>
        /// 释放资源
        /// 如果调用此方法，则该对象不能再被使用
        /// </summary>
        public void Dispose()
        {
            // After this call the control cannot render or collect data, since tempData is
            // disposed and all lookups are empty.
            if (tempData != null)
            {
                tempData.Dispose();
                tempData = null;
            }
            DataCellListened.Clear();
            DataColumnNameToCellDic.Clear();
            CellTBR_FZR_LSFS_TBRQClickListened.Clear();
            MarkedCell.Clear();
            // Unhooks the handlers from PreInit and the constructor, including the subscription on
            // the shared JTableContext.
            removeEvent();
            ClearCellStyle();
        }        
        #endregion
        #region 内部方法方法
        /// <summary>
        /// 绑定表单值变为的时间
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActiveSheet_CellChanged(object sender, GrapeCity.Windows.SpreadSheet.Data.CellChangedEventArgs e)
        {
            // Only changes to Value in the cell area are passed on. Style changes and header areas
            // are ignored.
            if (e.PropertyName == "Value" && e.SheetArea == SheetArea.Cells)
            {
                //更新数据集
                ValueChaged(e.Row, e.Column);
            }
        }
        /// <summary>
        /// 获取double值
        /// </summary>
        /// <param name="dataColumnName"></param>
        /// <returns></returns>
        private double GetDoubleValue(string dataColumnName)
        {
            // The value is read from the sheet cell when one is mapped, otherwise from row 0 of
            // tempData. Unknown columns, null and empty strings all give 0.
            object value = null;
            if (DataColumnNameToCellDic.ContainsKey(dataColumnName))
            {
                ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>
                    mcell = DataColumnNameToCellDic[dataColumnName];
                if (mcell != null && mcell.TResult != null)
                {
                    value = mcell.TResult.Value;
                }
                else if (tempData != null)
                {
                    // This branch is reached only for items registered with a null cell, such as
                    // Read items without a sheet position.
                    value = tempData.Achieve<object>(0, mcell.Item.DataColumnName);
                }
            }
            return Convert.ToDouble(value == null || string.IsNullOrEmpty(value.ToString()) ? "0" : value);
        }
        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="dataColumnName"></param>
        /// <returns></returns>
        private object GetValue(string dataColumnName)
        {
            // Follows the same lookup as GetDoubleValue, but returns the raw value, or null for
            // unknown columns.
            object value = null;
            if (DataColumnNameToCellDic.ContainsKey(dataColumnName))
            {
                ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>
                    mcell = DataColumnNameToCellDic[dataColumnName];
                if (mcell != null && mcell.TResult != null)
                {
                    value = mcell.TResult.Value;
                }
                else if (tempData != null)
                {
                    value = tempData.Achieve<object>(0, mcell.Item.DataColumnName);
                }
            }
            return value;
        }

        private void Instance_OnReporterInfoChangedHandler(object sender, ReporterInfoChangeEventArgs e)
        {
            // Copies the reporter info shared through JTableContext into the four cells. It needs
            // all four columns registered with sheet cells. It is attached only on editable forms.
            DataColumnNameToCellDic["fzr"].TResult.Text = e.fzr;
            DataColumnNameToCellDic["tbr"].TResult.Text = e.tbr;
            DataColumnNameToCellDic["lxfs"].TResult.Text = e.lxfs;
            DataColumnNameToCellDic["tbrq"].TResult.Text = e.tbrq.ToString("yyyy-MM-dd");
        }
        private void JTable_ClipboardChanged(object sender, EventArgs e)
        {
            // Captures the first selection as the copy source for the next paste, since the
            // default paste is replaced in JTable_ClipboardPasting.
            columnIndex = this.ActiveSheet.Selections[0].Column;
            rowIndex = this.ActiveSheet.Selections[0].Row;
            columnCount = this.ActiveSheet.Selections[0].ColumnCount;
            rowCount = this.ActiveSheet.Selections[0].RowCount;
        }
        private void JTable_ClipboardPasting(object sender, ClipboardPastingEventArgs e)
        {
            // A cut is pasted as values only, so formats and formulas are not moved into the
            // target.
            if (e.IsCutting)
            {
                e.PasteOption = ClipboardPasteOptions.Values;
            }
            // The block is copied from the recorded source only when none of the destination cells
            // is locked and a source is waiting.
            if (IsCopy(this.ActiveSheet.Selections[0].Row, this.ActiveSheet.Selections[0].Column) && rowIndex != -1 && columnIndex != -1)
            {
                this.ActiveSheet.CopyTo(rowIndex, columnIndex, this.ActiveSheet.Selections[0].Row, this.ActiveSheet.Selections[0].Column,
                                                             rowCount, columnCount, CopyToOption.Value);
                // Clearing the origin means each copy can be pasted through this path only once.
                rowIndex = -1;
                columnIndex = -1;
            }
        }

        private bool IsCopy(int startRow, int startColumn)
        {
            // The block checked starts at the paste target and has the source's size. For example,
            // a 2×3 source pasted at (10,2) checks rows 10–11 and columns 2–4. With a zero size
            // nothing is checked and true is returned.
            for (int r = startRow; r < startRow + rowCount; r++)
            {
                for (int c = startColumn; c < startColumn + columnCount; c++)
                {
                    if (this.ActiveSheet.Cells[r, c].Locked)
                        return false;
                }
            }
            return true;
        }
        private void JTable_EnterCell(object sender, GrapeCity.Windows.SpreadSheet.UI.EnterCellEventArgs e)
        {
            // A new array is used as the key, so these lookups depend on ArrayIEqualityComparer
            // comparing elements rather than references.
            int[] pos = new int[] { e.Row, e.Column };
            // Only data cells are in DataCellListened, and they are always registered with a sheet
            // cell, so TResult below is set.
            if (DataCellListened.ContainsKey(pos))
            {
                string key = DataCellListened[pos];
                if (DataColumnNameToCellDic.ContainsKey(key))
                {
                    ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell>   mc = DataColumnNameToCellDic[key];
                    CellEventArgs cea = new CellEventArgs();
                    cea.Column = e.Column;
                    cea.Row = e.Row;
                    cea.OriginalSource = this;
                    cea.Setting = this.Setting;
                    cea.Item = mc.Item;
                    cea.Value = mc.TResult.Value;
                    if (CellEnterEvent != null)
                    {
                        CellEnterEvent(this, cea);
                    }
                }
            }
            else
            {
                // Entering a reporter-info cell gathers the current four texts. An unparsable date
                // becomes now. They are sent to JTableContext before any change.
                if (CellTBR_FZR_LSFS_TBRQClickListened.Contains(pos))
                {
                    ReporterInfoChangeEventArgs eventArgs = new ReporterInfoChangeEventArgs();

                    eventArgs.fzr = DataColumnNameToCellDic["fzr"].TResult.Text;
                    eventArgs.tbr = DataColumnNameToCellDic["tbr"].TResult.Text;
                    eventArgs.lxfs = DataColumnNameToCellDic["lxfs"].TResult.Text;
                    DateTime dt = DateTime.Now;
                    if (DateTime.TryParse(DataColumnNameToCellDic["tbrq"].TResult.Text, out dt) == false)
                    {
                        dt = DateTime.Now;
                    }
                    eventArgs.tbrq = dt;
                    JTableContext.Instance.RaiseReporterInfoWillChange(this, eventArgs);
                }
                else
                {
                    // Every other cell raises both events with null arguments.
                    if (CellEnterEvent != null)
                    {
                        CellEnterEvent(this, null);
                    }
                    JTableContext.Instance.RaiseReporterInfoWillChange(this, null);
                }
            }
        }

        private void JTable_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void JTable_ValidationDragDropBlock(object sender, ValidationDragDropBlockEventArgs e)
        {

        }

        private void JTable_ValidationPasting(object sender, ValidationPastingEventArgs e)
        {
            // A paste is refused when the top-left cell of the target range is not mapped. Other
            // cells of the range are not checked here.
            var toRange = e.ToRange;
            ModelJTableMappingItem item = Mapping.Items.Find(itor => itor.ExcelPosition != null && itor.ExcelPosition[0] == toRange.Row && itor.ExcelPosition[1] == toRange.Column);
            //不符合模版规合的，直接以数据无效处理
            if (item == null)
            {
                e.IsInvalid = true;
            }
        }

        private void JTableBase_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            // Logs the rejected value with the item title and its original position when the cell
            // is mapped, and with the sheet position otherwise.
            string curValue = string.Empty;
            var originalData = this.ActiveSheet.Cells[e.Row, e.Column].Value;
            if (originalData != null && originalData != System.DBNull.Value)
            {
                curValue = originalData.ToString().Trim();
            }
            ModelJTableMappingItem item = Mapping.Items.Find(itateror => itateror.ExcelPosition != null && itateror.ExcelPosition[0] == e.Row && itateror.ExcelPosition[1] == e.Column);
            if (item != null)
            {
                log.Error(string.Format("自动校验：数据科目\"{0} [{1},{2}]\"输入或粘贴的数值[{3}]不正确", item.Title, item.OrgPosition[0], item.OrgPosition[1], curValue));
            }
            else
            {
                log.Error(string.Format("自动校验：表格数据格\"[{0},{1}]\"输入或粘贴的数值[{2}]不正确", e.Row, e.Column, originalData));
            }
            // Discard drops the invalid entry instead of keeping it.
            e.ValidationResult = GrapeCity.Windows.SpreadSheet.UI.UndoRedo.DataValidationResult.Discard;

        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void PreInit()
        {
            // Sets sheet options on every Init call. The handlers below are added again on each
            // call as well.
            this.TabStripVisibility = Visibility.Collapsed;
            // Protection on both the control and the sheet makes each cell's Locked flag take
            // effect. Only Write cells that ReanderFormat unlocks can be typed into.
            this.Protect = true;
            this.AutoClipboard = true;
            // Pasting brings in values only, so template formats and formulas in the target cells
            // survive.
            this.ClipBoardOptions = ClipboardPasteOptions.Values;
            this.CanUserDragDrop = false;//用户是否能对单元格内容进行拖放
            this.CanUserDragFill = false;//用户是否能通过拖动来自动填充单元格
            this.CanUserEditFormula = false;//用户是否能编辑公式
            this.ShowDragDropTip = false;//指定拖放操作是否显示工具提示
            this.ShowDragFillTip = false;//指定拖动操作是否显示工具提示
            this.ShowColumnRangeGroup = false;//指定是否显示列的折叠显示/隐藏控件
            this.ShowFreezeLine = false;//指定是否显示冻结窗格线
            this.ShowRowRangeGroup = false;//指定是否显示行的折叠显示/隐藏控件
            this.TabStripEditable = false;//指定用户是否可以修改工作表标签
            this.TabStripInsertTab = false;//指定用户是否可以通过按住 Ctrl 键并双击容器内某个工作表来插入工作表
            this.TabStripVisibility = Visibility.Collapsed;//是否显示工作表标签
            this.CanUserUndo = true;//指定是否启用表单的恢复/撤消功能
            this.CanUserZoom = true;//设置用户是否可以通过按 Ctrl 键并滚动鼠标滚轮来设置 TableView 的缩放级别
            this.Background = new SolidColorBrush(Colors.White);//设置表格背景颜色

            this.View.ValidateForPasting = true;//指定在粘贴操作之前是否验证表单单元格
            this.ActiveSheet.ShowGridLine = true; ;//指定是否显示工作表网格线
            this.ActiveSheet.Protect = true;//确定是否对工作表提供了保护
            this.ActiveSheet.AutoGenerateColumns = false;//指定是否自动为数据源中的每百列创建单元格
            // Column indexing here assumes the template has at least one column.
            this.ActiveSheet.Columns[0, this.ActiveSheet.ColumnCount - 1].CanUserResize = true;//指定用戶是否可以调整列的宽度
            this.ActiveSheet.RowHeader.ColumnCount = 0;//行头的列数
            this.ActiveSheet.ColumnHeader.RowCount = 0;//列头的行数

            // Edit checks, clipboard handling, scroll freezing, key navigation and reporter sync
            // are added only for editable forms. EnterCell is added in every case.
            if (this.Setting != null && !this.Setting.ReadOnly)
            {
                this.ValidationDragDropBlock += new EventHandler<ValidationDragDropBlockEventArgs>(JTable_ValidationDragDropBlock);
                this.ValidationPasting += new EventHandler<ValidationPastingEventArgs>(JTable_ValidationPasting);
                this.ClipboardPasting += new EventHandler<ClipboardPastingEventArgs>(JTable_ClipboardPasting);
                this.ClipboardChanged += new EventHandler<EventArgs>(JTable_ClipboardChanged);
                this.ValidationError += new EventHandler<ValidationErrorEventArgs>(JTableBase_ValidationError);
                this.ActiveSheet.CellChanged += new EventHandler<CellChangedEventArgs>(ActiveSheet_CellChanged);
                
                
                
                this.TopRowChanged += new EventHandler<ViewportEventArgs>(SpreadSheet_TopRowChanged);
                this.LeftColumnChanged += new EventHandler<ViewportEventArgs>(SpreadSheet_LeftColumnChanged);

                // The Tab and Enter keys are replaced or added in the key map, so they move
                // between mapped cells instead of doing the default moves.
                KeyStroke tabKey = new KeyStroke(Key.Tab, ModifierKeys.None);
                if (this.View.KeyMap.ContainsKey(tabKey))
                {
                    this.View.KeyMap[tabKey] = new GrapeCity.Windows.SpreadSheet.UI.SpreadAction(SpreadSheet_TabKeyDown);
                }
                else
                {
                    this.View.KeyMap.Add(tabKey, new GrapeCity.Windows.SpreadSheet.UI.SpreadAction(SpreadSheet_TabKeyDown));
                }
                KeyStroke enterKey = new KeyStroke(Key.Return, ModifierKeys.None);
                if (this.View.KeyMap.ContainsKey(enterKey))
                {
                    this.View.KeyMap[enterKey] = new GrapeCity.Windows.SpreadSheet.UI.SpreadAction(SpreadSheet_EnterKeyDown);
                }
                else
                {
                    this.View.KeyMap.Add(enterKey, new GrapeCity.Windows.SpreadSheet.UI.SpreadAction(SpreadSheet_EnterKeyDown));
                }
                // Moving the mouse onto the view gives it focus, and leaving commits any open
                // edit.
                this.View.MouseLeave += new MouseEventHandler(View_MouseLeave);
                this.View.MouseEnter += new MouseEventHandler(View_MouseEnter);
                JTableContext.Instance.OnReporterInfoChangedHandler += new EventHandler<ReporterInfoChangeEventArgs>(Instance_OnReporterInfoChangedHandler);
            }
            this.EnterCell += new EventHandler<EnterCellEventArgs>(JTable_EnterCell);
        }
        /// <summary>
        /// 将对应的处理项目和单元格匹配起来
        /// </summary>
        /// <param name="item">处理项对象</param>
        /// <param name="cell">单元格对象</param>
        /// <returns></returns>
        private bool SetSpreadSheetCellValue(ModelJTableMappingItem item, GrapeCity.Windows.SpreadSheet.Data.Cell cell)
        {
            // Fills cells whose value comes from Setting. It returns true when it did so, so
            // SetValue does not overwrite them with row data, and false for all other columns.
            bool valid = true;
            switch (item.DataColumnName)
            {
                case "dwmc":
                    cell.Value = this.Setting.DWMC;
                    break;
                case "dqdm":
                    // A non-empty Source value takes precedence over the Setting value for both
                    // dqdm and dqmc.
                    cell.Value = string.IsNullOrEmpty(Setting.SourceDQDM)
                        ? this.Setting.DQDM
                        : Setting.SourceDQDM;
                    break;
                case "dqmc":
                    cell.Value = string.IsNullOrEmpty(Setting.SourceDQMC)
                        ? this.Setting.DQMC
                        : Setting.SourceDQMC;
                    break;
                case "lsgx":
                    cell.Value = this.Setting.LSGX;
                    break;
                case "xxlb":
                    cell.Value = this.Setting.XXLB;
                    break;

                case "bzsm":
                    cell.Value = this.Setting.BZSM;
                    break;
                default:
                    valid = false;
                    break;
            }
            return valid;
        }

        /// <summary>
        /// 设置数据集的值
        /// </summary>
        /// <param name="dataColumnName"></param>
        /// <param name="value"></param>
        public void SetValue(string dataColumnName, object value)
        {
            // Unknown column names are ignored. Known ones are written to their sheet cell, or to
            // row 0 of tempData when they have none.
            if (DataColumnNameToCellDic.ContainsKey(dataColumnName))
            {
                ModelMappingCell<GrapeCity.Windows.SpreadSheet.Data.Cell> mcell = DataColumnNameToCellDic[dataColumnName];
                //激活数值自动转换功能 by Rate
                if (mcell.Item.Rate > 0 && value != null)
                {
                    // Stored values are divided by Rate for display. For example, 125000 with Rate
                    // 10000 shows as "12.5". Zero and most negative values are not divided.
                    string text = value.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        double v = 0;
                        if (double.TryParse(value.ToString(), out v))
                        {
                            // Negative values are divided only for j_nc_jzchj and j_hj_jzchj on
                            // j1_7 and j2_6, matching the exception in AchieveData.
                            if (v > 0 || (v < 0 && (Mapping.Sign == "j1_7" || Mapping.Sign == "j2_6")
                                && (dataColumnName == "j_nc_jzchj" || dataColumnName == "j_hj_jzchj")))
                            {
                                value = (v / mcell.Item.Rate).ToString();
                            }
                        }
                        else
                        {
                            // Text that is not numeric in a Rate column shows a message box and
                            // writes nothing.
                            System.Windows.MessageBox.Show( "单元格值出错");
                            return;
                        }
                    }
                }
                if (mcell != null && mcell.TResult != null)
                {

                    // Setting-derived cells keep what SetSpreadSheetCellValue wrote, and the
                    // passed value is ignored.
                    if (!SetSpreadSheetCellValue(mcell.Item, mcell.TResult))
                    {
                        // Unless the data is a copy, fen columns get a parsed double so their
                        // two-decimal format applies. Text that fails to parse becomes 0.
                        if (!Setting.IsDataCopy && Beldevo.Year_2020_Rep.JTableLibUnity.FenColumnConfigHelper.IsFenColumn(dataColumnName, Mapping.Sign) == true)
                        {
                            double valueD = 0;
                            double.TryParse(value.ToString(), out valueD);
                            mcell.TResult.Value = valueD;
                        }
                        else
                        {
                            mcell.TResult.Value = value;
                        }
                    }
                }
                else if (tempData != null)
                {
                    // Columns without a sheet cell are kept in row 0, where GetValue and
                    // AchieveData's fixed-column path can see them.
                    tempData.SetRow(0,mcell.Item.DataColumnName, value);
                }
            }
        }
        /// <summary>
        /// 回车事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpreadSheet_EnterKeyDown(object sender, GrapeCity.Windows.SpreadSheet.UI.ActionEventArgs e)
        {
            // Ends any open edit, then moves to the next mapped cell down the column. The starting
            // cell is skipped.
            this.View.StopCellEditing(false);

            const int firstIndex = 0;
            var lastRow = this.ActiveSheet.ActiveRowIndex;
            var lastColumn = this.ActiveSheet.ActiveColumnIndex;

            var row = lastRow;
            var column = lastColumn;
            bool isExist = false;
            // The search moves down from the active cell to the bottom, then continues from row 0
            // of the next column. After the last column it wraps back to column 0. For example,
            // from (5,2) it checks (6,2) onward, then (0,3).
            do
            {
                while (!isExist && row < this.ActiveSheet.RowCount)
                {
                    // The starting cell is stepped over so that the cursor always moves.
                    if (lastRow == row && lastColumn == column)
                    {
                        row++;
                        continue;
                    }
                    if (Mapping.Items.Exists(item => item.ExcelPosition != null && item.ExcelPosition[0] == row && item.ExcelPosition[1] == column))
                    {
                        this.ActiveSheet.SetActiveCell(row, column);
                        isExist = true;
                        break;
                    }
                    row++;
                }
                row = firstIndex;
                column++;
                if (column == this.ActiveSheet.ColumnCount)
                {
                    column = firstIndex;
                }
            } while (!isExist && column < this.ActiveSheet.ColumnCount);
            // Marking the action handled stops the control's default Enter move.
            e.Handled = true;
        }

        private void SpreadSheet_LeftColumnChanged(object sender, ViewportEventArgs e)
        {
            // Keeps the frozen columns and hidden range in line with horizontal scrolling. For
            // example, with FrozenColumnCount 3, scrolling to column 1 shows the hidden columns
            // and unfreezes, and scrolling to column 5 freezes three and hides them.
            if (Mapping.FrozenColumnCount >= 0)
            {
                //表单中浏览列小于冻结窗格中的列的情况下，显示全部列
                if (e.NewIndex < Mapping.FrozenColumnCount)
                {
                    // Both ends of the hidden range must be set, that is 0 or more, before the
                    // columns are shown or hidden.
                    if (Mapping.HiddenColumnBeginIndex >= 0 && Mapping.HiddenColumnEndIndex >= 0)
                    {
                        this.ActiveSheet.Columns[Mapping.HiddenColumnBeginIndex, Mapping.HiddenColumnEndIndex].IsVisible = true;
                    }
                    this.ActiveSheet.FrozenColumnCount = 0;
                }
                else if (e.NewIndex == Mapping.FrozenColumnCount && e.OldIndex > e.NewIndex)
                {
                    // Coming back exactly to the frozen boundary from the right shows the hidden
                    // columns but keeps the freeze.
                    if (Mapping.HiddenColumnBeginIndex >= 0 && Mapping.HiddenColumnEndIndex >= 0)
                    {
                        this.ActiveSheet.Columns[Mapping.HiddenColumnBeginIndex, Mapping.HiddenColumnEndIndex].IsVisible = true;
                    }
                }
                // Scrolling past the boundary freezes FrozenColumnCount columns again and hides
                // the configured range.
                if (e.NewIndex > Mapping.FrozenColumnCount)
                {
                    this.ActiveSheet.FrozenColumnCount = Mapping.FrozenColumnCount;
                    if (Mapping.HiddenColumnBeginIndex >= 0 && Mapping.HiddenColumnEndIndex >= 0)
                    {
                        this.ActiveSheet.Columns[Mapping.HiddenColumnBeginIndex, Mapping.HiddenColumnEndIndex].IsVisible = false;
                    }
                }

               
                
            }
        }

        /// <summary>
        /// 按下Tab事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpreadSheet_TabKeyDown(object sender, GrapeCity.Windows.SpreadSheet.UI.ActionEventArgs e)
        {
            // Works like the Enter handler, but moves right along the row and wraps to row 0 after
            // the last row.
            this.View.StopCellEditing(false);
            const int firstIndex = 0;
            var lastRow = this.ActiveSheet.ActiveRowIndex;
            var lastColumn = this.ActiveSheet.ActiveColumnIndex;

            var row = lastRow;
            var column = lastColumn;
            bool isExist = false;
            do
            {
                // The starting cell is stepped over, and any mapped cell counts as a stop,
                // including read-only ones.
                while (!isExist && column < this.ActiveSheet.ColumnCount)
                {
                    if (lastRow == row && lastColumn == column)
                    {
                        column++;
                        continue;
                    }
                    if (Mapping.Items.Exists(item => item.ExcelPosition != null && item.ExcelPosition[0] == row && item.ExcelPosition[1] == column))
                    {
                        this.ActiveSheet.SetActiveCell(row, column);
                        isExist = true;
                        break;
                    }
                    column++;
                }
                // After each row the search restarts at column 0 of the next row.
                column = firstIndex;
                row++;
                if (row == this.ActiveSheet.RowCount)
                {
                    row = firstIndex;
                }
            } while (!isExist && row < this.ActiveSheet.RowCount);
            e.Handled = true;
        }
        /// <summary>
        /// Top
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpreadSheet_TopRowChanged(object sender, ViewportEventArgs e)
        {
            // This is the row version of SpreadSheet_LeftColumnChanged. It acts only when both the
            // frozen row count and its begin index are configured, and it also toggles the single
            // rows listed in HiddenRows.
            if (Mapping.FrozenRowCount >= 0 && Mapping.FrozenRowBeginIndex >= 0)
            {
                //表单中浏览行小于冻结窗格中的行的情况下，显示全部行
                if (e.NewIndex < Mapping.FrozenRowCount)
                {
                    if (Mapping.HiddenRowBeginIndex >= 0 && Mapping.HiddenRowEndIndex >= 0)
                    {
                        this.ActiveSheet.Rows[Mapping.HiddenRowBeginIndex, Mapping.HiddenRowEndIndex].IsVisible = true;
                    }
                    if (Mapping.HiddenRows != null)
                    {
                        for (int i = 0; i < Mapping.HiddenRows.Count; i++)
                        {
                            this.ActiveSheet.Rows[Mapping.HiddenRows[i]].IsVisible = true;
                        }
                    }                    
                    this.ActiveSheet.FrozenRowCount = 0;
                }

                // Coming back exactly to the frozen boundary from below shows the hidden rows but
                // keeps the freeze.
                if (e.NewIndex == Mapping.FrozenRowCount && e.OldIndex > e.NewIndex)
                {
                    if (Mapping.HiddenRowBeginIndex >= 0 && Mapping.HiddenRowEndIndex >= 0)
                    {
                        this.ActiveSheet.Rows[Mapping.HiddenRowBeginIndex, Mapping.HiddenRowEndIndex].IsVisible = true;
                    }
                    if (Mapping.HiddenRows != null)
                    {
                        for (int i = 0; i < Mapping.HiddenRows.Count; i++)
                        {
                            this.ActiveSheet.Rows[Mapping.HiddenRows[i]].IsVisible = true;
                        }
                    }
                }

                // Scrolling past the boundary freezes FrozenRowCount rows again and hides both the
                // range and the listed rows.
                if (e.NewIndex > Mapping.FrozenRowCount)
                {   
                    this.ActiveSheet.FrozenRowCount = Mapping.FrozenRowCount;
                    if (Mapping.HiddenRowBeginIndex >= 0 && Mapping.HiddenRowEndIndex >= 0)
                    {
                    this.ActiveSheet.Rows[Mapping.HiddenRowBeginIndex, Mapping.HiddenRowEndIndex].IsVisible = false;
                    }
                    if (Mapping.HiddenRows != null)
                    {
                        for (int i = 0; i < Mapping.HiddenRows.Count; i++)
                        {
                            this.ActiveSheet.Rows[Mapping.HiddenRows[i]].IsVisible = false;
                        }
                    }
                }
               
            }
        }

        /// <summary>
        /// 提高打开表单的速度
        /// </summary>
        private void SpreadSheetResume()
        {
            // Undoes SpreadSheetSuspend in the reverse order, so calc and events resume before
            // refresh and recalculation are turned back on.
            this.ResumeCalcService();
            this.ResumeEvent();
            this.AutoRefresh = true;
            this.AutoRecalculation = true;
        }
        /// <summary>
        /// 提高打开表单的速度
        /// </summary>
        private void SpreadSheetSuspend()
        {
            // Must be paired with SpreadSheetResume. Until then the sheet neither refreshes,
            // recalculates nor raises events.
            this.AutoRefresh = false;
            this.AutoRecalculation = false;
            this.SuspendEvent();
            this.SuspendCalcService();
        }

        /// <summary>
        /// Mouse在区域移入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as SpreadView).Focus();
        }
        /// <summary>
        /// Mouse在区域栘出事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as SpreadView).StopCellEditing(false);
        }

        
        /// <summary>
        /// 清理单元格样式
        /// </summary>
        public void ClearCellStyle()
        {
        }


        /// <summary>
        /// Mirrors the subscriptions in PreInit. Removal works with new delegates because delegates
        /// to the same method on the same instance compare equal.
        /// </summary>
        private void removeEvent()
        {
            if (this.Setting != null && !this.Setting.ReadOnly)
            {
                this.ValidationDragDropBlock -= new EventHandler<ValidationDragDropBlockEventArgs>(JTable_ValidationDragDropBlock);
                this.ValidationPasting -= new EventHandler<ValidationPastingEventArgs>(JTable_ValidationPasting);
                this.ClipboardPasting -= new EventHandler<ClipboardPastingEventArgs>(JTable_ClipboardPasting);
                this.ClipboardChanged -= new EventHandler<EventArgs>(JTable_ClipboardChanged);
                this.ValidationError -= new EventHandler<ValidationErrorEventArgs>(JTableBase_ValidationError);
                this.ActiveSheet.CellChanged -= new EventHandler<CellChangedEventArgs>(ActiveSheet_CellChanged);
                this.TopRowChanged -= new EventHandler<ViewportEventArgs>(SpreadSheet_TopRowChanged);
                this.LeftColumnChanged -= new EventHandler<ViewportEventArgs>(SpreadSheet_LeftColumnChanged);
                this.View.MouseLeave -= new MouseEventHandler(View_MouseLeave);
                this.View.MouseEnter -= new MouseEventHandler(View_MouseEnter);
                JTableContext.Instance.OnReporterInfoChangedHandler -= new EventHandler<ReporterInfoChangeEventArgs>(Instance_OnReporterInfoChangedHandler);
            }
            this.EnterCell -= new EventHandler<EnterCellEventArgs>(JTable_EnterCell);
            // The shared reporter-info handler is removed a second time here. Removing a handler
            // that is no longer attached has no effect.
            this.Unloaded -= new RoutedEventHandler(JTable_Unloaded);
            JTableContext.Instance.OnReporterInfoChangedHandler -= new EventHandler<ReporterInfoChangeEventArgs>(Instance_OnReporterInfoChangedHandler);

        }
        #endregion


    }
}
