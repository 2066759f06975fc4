/*
 * Loads a rule template workbook and rewrites each row's source formula. Compound row/column
 * references become flat signed sums of single-cell references, located through the 行次/栏次 headers
 * of a source workbook. The rewritten copy is saved and parsed into jsdrMappingRule objects. The
 * constructor fixes the order: delete the old output file, rewrite it via FormatedSettingFile,
 * then parse it with parseSettingFile, so the rules match the sheet layout of the workbook passed
 * in. Import evaluates the rules into in-memory JTable workbooks, and BatchImport writes them to
 * the database as one batch of UPDATE statements; both apply the same zeroing rules keyed on
 * LSGXDM and XXLBDM.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GemBox.Spreadsheet;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.DataAccess.JTable;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.JTableLibUnity;

namespace Beldevo.Year_2020_Rep.JTableLib.jsdr
{
    /// <summary>
    /// Cell positions in the rules are resolved against the workbook given at construction, so a
    /// workbook with a different sheet layout needs a new instance.
    /// </summary>
    public class JSDR
    {
        IDALJTable jtableDal;
        /// <summary>
        /// Buffer of (table, column, value) triples that BatchImport fills from the rules and then
        /// turns into UPDATE statements; it is cleared at the start of each BatchImport call.
        /// </summary>
        List<GenericKV<string, string, double>> columnValues = new List<GenericKV<string, string, double>>();
        /// <summary>
        /// Filled once by parseSettingFile during construction, in template row order, and reused
        /// by every Import and BatchImport call.
        /// </summary>
        IList<jsdrMappingRule> rules;
        private log4net.ILog Log = log4net.LogManager.GetLogger("JSDR");

        public JSDR(string settingFilePath, ExcelFile jsExcel)
        {
            // Removing the previous output first means parseSettingFile can never read a stale
            // rule file; if FormatedSettingFile saves nothing, the later load finds no file at
            // all.
            if (File.Exists(settingFilePath))
                File.Delete(settingFilePath);
            //预处理
            FormatedSettingFile(settingFilePath, jsExcel);
            // The list must exist before parseSettingFile adds to it.
            rules = new List<jsdrMappingRule>();
            //解析
            parseSettingFile(settingFilePath);

            jtableDal = DALResolver.Instance.Resolve<IDALJTable>();
        }

        /// <summary>
        /// 解析公式设置文件
        /// </summary>
        /// <param name="settingFilePath"></param>
        void parseSettingFile(string settingFilePath)
        {
            // Reads the file FormatedSettingFile just saved, so its source cells already hold the
            // flattened formulas.
            ExcelFile settingFile = GemBox.Spreadsheet.ExcelFile.Load(settingFilePath);
            var rows = settingFile.Worksheets[0].Rows;
            using (var itor = rows.GetEnumerator())
            {
                // The first MoveNext consumes the header row; a sheet with only a header, or with
                // no rows, yields no rules.
                if (itor.MoveNext())
                {
                    //第一行为表头
                    while (itor.MoveNext())
                    {
                        var ervCurrent = itor.Current;
                        // Rows with an empty source cell are skipped, including rows whose formula
                        // flattened to nothing.
                        if (ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value != null)
                        {
                            try
                            {
                                this.rules.Add(new jsdrMappingRule(ervCurrent));
                            }
                            catch (Exception ex)
                            {
                                // A row that jsdrMappingRule rejects is logged with its row index
                                // and source text and then rethrown, so one bad row makes the
                                // whole constructor fail.
                                this.Log.DebugFormat("第{0}行：{1}；{2}", ervCurrent.Index, ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value, ex.Message);
                                throw;
                            }
                        }
                    }
                }
            }
        }
        public void Import(ExcelFile jsExcel, IEnumerable<Common.JTable> jTables)
        {
            // Keyed by Setting.Sign; when two tables share a sign, the first one in the sequence
            // wins and the later one receives no values.
            Dictionary<string, Common.JTable> dic_jTable = new Dictionary<string, Common.JTable>();
            foreach (Common.JTable item in jTables)
            {
                if (!dic_jTable.ContainsKey(item.Setting.Sign))
                    dic_jTable.Add(item.Setting.Sign, item);
            }

            Dictionary<string, ExcelWorksheet> dicst_bycode = new Dictionary<string, ExcelWorksheet>();
            foreach (ExcelWorksheet st in jsExcel.Worksheets)
            {
                // Sheets are keyed by the part of the name before the first space, e.g. 'F01 abc'
                // becomes 'F01'; two sheets with the same prefix make Dictionary.Add throw.
                string key = st.Name;
                int index = key.IndexOf(' ');
                if (index != -1)
                    key = key.Substring(0, index);
                dicst_bycode.Add(key, st);
            }

            // Rules whose target table is not among jTables are skipped without any message.
            foreach (var rule in rules)
            {
                if (dic_jTable.ContainsKey(rule.JYJF_Table))
                {
                    bool isSucceed = false;
                    double value = 0;
                    try
                    {
                        // When CalcSrcValue reports failure, the target cell is left untouched
                        // rather than set to zero.
                        value = rule.CalcSrcValue(dicst_bycode,out isSucceed);
                        if (isSucceed)
                        {
                            Common.JTable jtable = dic_jTable[rule.JYJF_Table];
                            int lsgx = jtable.Setting.LSGXDM;
                            int xxlx = jtable.Setting.XXLBDM;
                            if (!string.IsNullOrEmpty(rule.JYJF_Table))
                            {
                                // For the listed columns the computed value is overridden to 0
                                // according to the table's LSGXDM and XXLBDM codes. For example, a
                                // j1_2 rule for j_bnsr_fczzxz with LSGXDM 24 writes 0, and a j2_2
                                // rule with LSGXDM 11 and XXLBDM 413 also writes 0. These cases
                                // mirror the SQL zeroing statements at the end of BatchImport.
                                switch (rule.JYJF_Table)
                                {
                                    case "j1_2":
                                        //事业内附属单位本年收入特殊规则
                                        List<string> cols = new List<string> { "j_bnsr_fczzxz" };
                                        if (cols.Contains(rule.jyjf_Column))
                                        {
                                            if (lsgx == 14 || lsgx == 24 || lsgx == 25 || lsgx == 26)
                                                value = 0;
                                        }
                                        break;
                                    case "j1_3":
                                        //房产租赁明细账公式特殊规则
                                        cols = new List<string> { "j_fczzxz_zj", "j_fczzxz_syxjfzc", "j_fczzxz_zbxzc", "j_fczzxz_fwjzwgj", "j_fczzxz_bgsbgz", "j_fczzxz_zysbgz", "j_fczzxz_dxxs", "j_fczzxz_xxwl", "j_fczzxz_gwycgz", "j_fczzxz_qtjtgjgz", "j_fczzxz_wwhclpgz", "j_fczzxz_wxzcgz", "j_fczzxz_qtzbxzc", "j_fczzxz_tsgz", "j_fczzxz_nmysjzjy", "j_fczzxz_syxxmzc", "j_fczzxz_syxzbxzc", "j_fczzxz_syxfwjzwgj", "j_fczzxz_syxbgsbgz", "j_fczzxz_syxzysbgz", "j_fczzxz_syxdxxs", "j_fczzxz_syxxxwl", "j_fczzxz_syxgwycgz", "j_fczzxz_syxqtjtgjgz", "j_fczzxz_syxwwhclpgz", "j_fczzxz_syxwxzcgz", "j_fczzxz_syxqtzbxzc", "j_fczzxz_syxtsgz" };
                                        if (cols.Contains(rule.jyjf_Column))
                                        {
                                            if (lsgx == 14 || lsgx == 24 || lsgx == 25 || lsgx == 26)
                                                value = 0;
                                        }
                                        break;
                                    case "j2_2":
                                        //事业内附属单位本年收入特殊规则
                                        cols = new List<string> { "j_bnsr_fczzxz" };
                                        if (cols.Contains(rule.jyjf_Column))
                                        {
                                            if ((lsgx == 11 || lsgx == 12 || lsgx == 21 || lsgx == 22) && (xxlx == 413 || xxlx == 414 || xxlx == 416 || xxlx == 61 || xxlx == 72))
                                                value = 0;
                                            if (lsgx == 14 || lsgx == 24 || lsgx == 25 || lsgx == 26)
                                                value = 0;
                                        }
                                        break;
                                    case "j2_3":
                                        //房产租赁明细账公式特殊规则
                                        cols = new List<string> { "j_fczzxz_zj", "j_fczzxz_syxjfzc", "j_fczzxz_zbxzc", "j_fczzxz_fwjzwgj", "j_fczzxz_bgsbgz", "j_fczzxz_zysbgz", "j_fczzxz_dxxs", "j_fczzxz_xxwl", "j_fczzxz_gwycgz", "j_fczzxz_qtjtgjgz", "j_fczzxz_wwhclpgz", "j_fczzxz_wxzcgz", "j_fczzxz_qtzbxzc", "j_fczzxz_tsgz", "j_fczzxz_nmysjzjy", "j_fczzxz_syxxmzc", "j_fczzxz_syxzbxzc", "j_fczzxz_syxfwjzwgj", "j_fczzxz_syxbgsbgz", "j_fczzxz_syxzysbgz", "j_fczzxz_syxdxxs", "j_fczzxz_syxxxwl", "j_fczzxz_syxgwycgz", "j_fczzxz_syxqtjtgjgz", "j_fczzxz_syxwwhclpgz", "j_fczzxz_syxwxzcgz", "j_fczzxz_syxqtzbxzc", "j_fczzxz_syxtsgz" };
                                        if (cols.Contains(rule.jyjf_Column))
                                        {
                                            if ((lsgx == 11 || lsgx == 12 || lsgx == 21 || lsgx == 22) && (xxlx == 413 || xxlx == 414 || xxlx == 416 || xxlx == 61 || xxlx == 72))
                                                value = 0;
                                            if (lsgx == 14 || lsgx == 24 || lsgx == 25 || lsgx == 26)
                                                value = 0;
                                        }
                                        break;
                                }
                            }

                            // jyjf_CellIndex is a (row, column) pair into the active sheet of the
                            // target workbook; the value is written there in memory only, and
                            // nothing is saved in this method.
                            var cell = jtable.Workbook.ActiveSheet.Cells[rule.jyjf_CellIndex.Item1, rule.jyjf_CellIndex.Item2];
                            cell.Value = value;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while evaluating or writing is reported as an
                        // ArgumentException with a fixed message that does not name the rule.
                        throw new ArgumentException("计算公式出错");
                    }

                }
            }
        }

        /// <summary>
        /// 公共转移支付数据导入
        /// </summary>
        /// <param name="jsExcel"></param>
        /// <param name="jTables"></param>
        /// <param name="modelSchool"></param>
        public void BatchImport(ExcelFile jsExcel, List<string> jTables, Model.ModelSchoolInfo modelSchool)
        {
            // Uses the same prefix-before-space sheet keys as Import.
            Dictionary<string, ExcelWorksheet> dicst_bycode = new Dictionary<string, ExcelWorksheet>();
            foreach (ExcelWorksheet st in jsExcel.Worksheets)
            {
                string key = st.Name;
                int index = key.IndexOf(' ');
                if (index != -1)
                    key = key.Substring(0, index);
                dicst_bycode.Add(key, st);
            }

            // Built in the fixed order XXDM, DQDM, LSGXDM, XXLBDM, CXFLDM and handed to
            // InsertJSDR, which runs before any value is computed; the UPDATE batch built below
            // runs afterwards.
            var schoolInfoArr = new List<string>();
            schoolInfoArr.Add(modelSchool.XXDM);
            schoolInfoArr.Add(modelSchool.DQDM);
            schoolInfoArr.Add(modelSchool.LSGXDM.ToString());
            schoolInfoArr.Add(modelSchool.XXLBDM.ToString());
            schoolInfoArr.Add(modelSchool.CXFLDM.ToString());

            //在所有岗导入单位信息
            DALResolver.Instance.Resolve<IDALJTable>().InsertJSDR(jTables, schoolInfoArr);

            //计算所有数据第一步
            columnValues.Clear();
            foreach (var rule in rules)
            {
                // Matches the rule's table by exact string equality; rules for tables not in the
                // list are skipped.
                var tableName = jTables.FirstOrDefault(x => x == rule.JYJF_Table);
                if (tableName != null)
                {
                    try
                    {
                        //计算所有数据第二步
                        double dbValue = 0.0;
                        bool isSucceed;
                        double value = rule.CalcSrcValue(dicst_bycode, out isSucceed);
                        // Negative results are dropped before the success check, so no UPDATE is
                        // generated for that column.
                        if (value < 0) continue;
                        if (isSucceed && !string.IsNullOrEmpty(rule.jyjf_Column))
                        {   //百分数特殊处理
                            // Percentage columns are stored scaled by 100, e.g. a computed 0.25 is
                            // written as 25.
                            if (FenColumnConfigHelper.IsFenColumn(rule.jyjf_Column, tableName))
                                dbValue = value * 100;
                            else
                                dbValue = value;
                            // Each successful rule adds one entry; two rules for the same table
                            // and column produce two UPDATEs, and the later one takes effect when
                            // the batch runs in order.
                            columnValues.Add(new GenericKV<string, string, double>(tableName, rule.jyjf_Column, dbValue));
                        }
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException("计算公式出错");
                    }
                }
            }

            // Single quotes are doubled so the unit code stays one SQL string literal; a null XXDM
            // formats as an empty string inside the quotes.
            string xxdm = modelSchool.XXDM == null ? null : modelSchool.XXDM.Replace("'", "''");
            StringBuilder sb = new StringBuilder();
            foreach (var it in columnValues)
            {
                // For XXLBDM 412, 414 and 415 the WHERE clause also matches zxxcfxxlb to the
                // unit's XXLBDM, e.g. "where dwdm='X' and zxxcfxxlb=414"; other categories match
                // on dwdm only.
                if (modelSchool.XXLBDM == 412 || modelSchool.XXLBDM == 414 || modelSchool.XXLBDM == 415)
                    sb.AppendFormat("UPDATE {0} SET {1}={2} where dwdm='{3}' and zxxcfxxlb={4};", it.Key1, it.Key2, it.Key3, xxdm, modelSchool.XXLBDM);
                else
                    sb.AppendFormat("UPDATE {0} SET {1}={2} where dwdm='{3}';", it.Key1, it.Key2, it.Key3, xxdm);
            }

            //将机构数装入数据库
            if (jTables.All(item => item.StartsWith("j1")))
                sb.AppendFormat("update j1_1 set j_sl_jgs={0} where dwdm='{1}';", modelSchool.JGS, xxdm);
            else if (jTables.All(item => item.StartsWith("j2")))
            {
                // Reached only when every table name starts with j2. A mixed j1/j2 list writes no
                // count at all, and an empty list takes the j1 branch because All is true for an
                // empty sequence. The same zxxcfxxlb filter as the value updates applies.
                if (modelSchool.XXLBDM == 412 || modelSchool.XXLBDM == 414 || modelSchool.XXLBDM == 415)
                    sb.AppendFormat("update j2_1 set j_sl_jgs={0} where dwdm='{1}' and zxxcfxxlb={2};", modelSchool.JGS, xxdm, modelSchool.XXLBDM);
                else
                    sb.AppendFormat("update j2_1 set j_sl_jgs={0} where dwdm='{1}';", modelSchool.JGS, xxdm);
            }

            //预算执行情况公式特殊规则
            if (jTables.All(item => item.StartsWith("j1")))
            {
                //事业内附属单位本年收入特殊规则
                sb.Append("update j1_2 set j_bnsr_fczzxz=0 where (lsgxdm=14 or lsgxdm=24 or lsgxdm=25 or lsgxdm=26);");
                //房产租赁明细账公式特殊规则
                sb.Append("update j1_3 set j_fczzxz_zj=0,j_fczzxz_syxjfzc=0,j_fczzxz_zbxzc=0,j_fczzxz_fwjzwgj=0,j_fczzxz_bgsbgz=0,j_fczzxz_zysbgz=0,j_fczzxz_dxxs=0,j_fczzxz_xxwl=0,j_fczzxz_gwycgz=0,j_fczzxz_qtjtgjgz=0,j_fczzxz_wwhclpgz=0,j_fczzxz_wxzcgz=0,j_fczzxz_qtzbxzc=0,j_fczzxz_tsgz=0,j_fczzxz_nmysjzjy=0,j_fczzxz_syxxmzc=0,j_fczzxz_syxzbxzc=0,j_fczzxz_syxfwjzwgj=0,j_fczzxz_syxbgsbgz=0,j_fczzxz_syxzysbgz=0,j_fczzxz_syxdxxs=0,j_fczzxz_syxxxwl=0,j_fczzxz_syxgwycgz=0,j_fczzxz_syxqtjtgjgz=0,j_fczzxz_syxwwhclpgz=0,j_fczzxz_syxwxzcgz=0,j_fczzxz_syxqtzbxzc=0,j_fczzxz_syxtsgz=0 where (lsgxdm=14 or lsgxdm=24 or lsgxdm=25 or lsgxdm=26);");
            }
            else if (jTables.All(item => item.StartsWith("j2")))
            {
                //事业内附属单位本年收入特殊规则
                sb.Append("update j2_2 set j_bnsr_fczzxz=0 where (lsgxdm=11 or lsgxdm=12 or lsgxdm=21 or lsgxdm=22) and (xxlbdm=413 or xxlbdm=414 or xxlbdm=416 or xxlbdm=61 or xxlbdm=72);");
                // Like the j1 statements above, these zeroing updates carry no dwdm filter. They
                // clear the listed columns in every row of the table whose lsgxdm (and xxlbdm)
                // match, not only the unit just imported, repeating the overrides Import applies
                // in memory.
                sb.Append("update j2_2 set j_bnsr_fczzxz=0 where (lsgxdm=14 or lsgxdm=24 or lsgxdm=25 or lsgxdm=26);");
                //房产租赁明细账公式特殊规则
                sb.Append("update j2_3 set j_fczzxz_zj=0,j_fczzxz_syxjfzc=0,j_fczzxz_zbxzc=0,j_fczzxz_fwjzwgj=0,j_fczzxz_bgsbgz=0,j_fczzxz_zysbgz=0,j_fczzxz_dxxs=0,j_fczzxz_xxwl=0,j_fczzxz_gwycgz=0,j_fczzxz_qtjtgjgz=0,j_fczzxz_wwhclpgz=0,j_fczzxz_wxzcgz=0,j_fczzxz_qtzbxzc=0,j_fczzxz_tsgz=0,j_fczzxz_nmysjzjy=0,j_fczzxz_syxxmzc=0,j_fczzxz_syxzbxzc=0,j_fczzxz_syxfwjzwgj=0,j_fczzxz_syxbgsbgz=0,j_fczzxz_syxzysbgz=0,j_fczzxz_syxdxxs=0,j_fczzxz_syxxxwl=0,j_fczzxz_syxgwycgz=0,j_fczzxz_syxqtjtgjgz=0,j_fczzxz_syxwwhclpgz=0,j_fczzxz_syxwxzcgz=0,j_fczzxz_syxqtzbxzc=0,j_fczzxz_syxtsgz=0 where (lsgxdm=11 or lsgxdm=12 or lsgxdm=21 or lsgxdm=22) and (xxlbdm=413 or xxlbdm=414 or xxlbdm=416 or xxlbdm=61 or xxlbdm=72);");
                // This j2_3 statement covers the LSGXDM 14/24/25/26 case on its own, matching the
                // two independent checks in Import's j2_3 branch.
                sb.Append("update j2_3 set j_fczzxz_zj=0,j_fczzxz_syxjfzc=0,j_fczzxz_zbxzc=0,j_fczzxz_fwjzwgj=0,j_fczzxz_bgsbgz=0,j_fczzxz_zysbgz=0,j_fczzxz_dxxs=0,j_fczzxz_xxwl=0,j_fczzxz_gwycgz=0,j_fczzxz_qtjtgjgz=0,j_fczzxz_wwhclpgz=0,j_fczzxz_wxzcgz=0,j_fczzxz_qtzbxzc=0,j_fczzxz_tsgz=0,j_fczzxz_nmysjzjy=0,j_fczzxz_syxxmzc=0,j_fczzxz_syxzbxzc=0,j_fczzxz_syxfwjzwgj=0,j_fczzxz_syxbgsbgz=0,j_fczzxz_syxzysbgz=0,j_fczzxz_syxdxxs=0,j_fczzxz_syxxxwl=0,j_fczzxz_syxgwycgz=0,j_fczzxz_syxqtjtgjgz=0,j_fczzxz_syxwwhclpgz=0,j_fczzxz_syxwxzcgz=0,j_fczzxz_syxqtzbxzc=0,j_fczzxz_syxtsgz=0 where (lsgxdm=14 or lsgxdm=24 or lsgxdm=25 or lsgxdm=26);");
            }
            // All statements go out as one semicolon-joined batch; the zeroing rules come after
            // the value updates, so they override any value just written.
            DataBaseHelper.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// 预处理公式
        /// </summary>
        /// <param name="settingFilePath"></param>
        /// <param name="jsExcel"></param>
        void FormatedSettingFile(string settingFilePath, ExcelFile jsExcel)
        {
            // Uses the same prefix-before-space keying as Import and BatchImport, so sheet names
            // in the rewritten formulas resolve against the same keys later.
            Dictionary<string, ExcelWorksheet> dicst_bycode = new Dictionary<string, ExcelWorksheet>();
            foreach (ExcelWorksheet st in jsExcel.Worksheets)
            {
                string key = st.Name;
                int index = key.IndexOf(' ');
                if (index != -1)
                    key = key.Substring(0, index);
                dicst_bycode.Add(key, st);
            }

            // The template is read from the output path with every 'formal' removed, e.g.
            // 'jsdrformal.xls' becomes 'jsdr.xls'. Without 'formal' in the path, source and output
            // are the same file, which the constructor has already deleted.
            string fileName = settingFilePath.Replace("formal", "");
            var settingFile = GemBox.Spreadsheet.ExcelFile.Load(fileName);
            var rows = settingFile.Worksheets[0].Rows;
            using (var itor = rows.GetEnumerator())
            {
                // The first row is the header and is never rewritten.
                if (itor.MoveNext())
                {
                    //第一行为表头
                    while (itor.MoveNext())
                    {
                        var ervCurrent = itor.Current;
                        if (ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value != null)
                        {
                            try
                            {
                                string originalFormula = ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value.ToString();
                                string formatedFormula = GetFormatedFormula(originalFormula, dicst_bycode);

                                // The source cell is overwritten in the loaded workbook.
                                // GetFormatedFormula returns null when no term maps to a known
                                // sheet, which leaves the cell empty so parseSettingFile skips
                                // that row.
                                ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value = formatedFormula;
                            }
                            catch
                            {
                                // Logs the row index and the source text as it stood when the
                                // failure happened, then rethrows so construction stops.
                                Log.DebugFormat("第{0}行：{1}", ervCurrent.Index, ervCurrent.Cells[jsdrMappingRule.ColJsSrc].Value);

                                throw;
                            }
                        }
                    }
                    // Saved only when the sheet had at least a header row; otherwise no output
                    // file exists for parseSettingFile.
                    settingFile.Save(settingFilePath);
                }
            }
        }

        /// <summary>
        /// 把复杂公式转换成简单公式
        /// </summary>
        /// <param name="originalFormula"></param>
        /// <returns></returns>
        string GetFormatedFormula(string originalFormula, Dictionary<string, ExcelWorksheet> nameToSheet)
        {
            // Strips the 行 and 列 markers, line breaks and spaces, so e.g. 'sheetF01_(3行, 2列)'
            // becomes 'sheetF01_(3,2)'.
            originalFormula = originalFormula
                .Replace("行", "")
                .Replace("列", "")
                .Replace("\r", "")
                .Replace("\n", "")
                .Replace(" ", "");

            // Each piece after splitting on 'sheet' is one sheet term; the operator joining it to
            // the next term stays at the end of the previous piece.
            List<string> items = originalFormula.Split(new string[] { "sheet" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            List<string> ops = new List<string>();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < items.Count; i++)
            {
                // ops[i] is the sign of items[i]: the first term is positive and each trailing
                // operator belongs to the following term. Example:
                // 'sheetF01_(3,2)-sheetCS03_(4,1)' gives items ['F01_(3,2)', 'CS03_(4,1)'] and ops
                // ['+', '-']. Adjacent terms must be joined by + or -, otherwise ops is shorter
                // than items and the second loop throws.
                if (i == 0) ops.Add("+");
                var cur = items[i];
                if (cur.EndsWith("-") || cur.EndsWith("+"))
                {
                    ops.Add(cur[cur.Length - 1].ToString());
                    items[i] = cur.TrimEnd('-', '+');
                }
            }

            for (int i = 0; i < items.Count; i++)
            {
                // A term on a sheet missing from the workbook unfolds to an empty string and is
                // dropped.
                string unfolded = GetUnFolded(items[i], ops[i], nameToSheet);
                if (!string.IsNullOrEmpty(unfolded))
                    sb.Append(unfolded);
            }

            // Each unfolded piece starts with its sign, so the leading '+' is trimmed; a formula
            // with no usable term yields null.
            return sb.Length == 0 ? null : sb.ToString().TrimStart('+');
        }

        /// <summary>
        /// 得到数据起点
        /// </summary>
        /// <param name="sheetname"></param>
        /// <param name="rowName"></param>
        /// <param name="colName"></param>
        /// <returns></returns>
        Tuple<int, int> GetDataStartPosition(string sheetname, Dictionary<string, ExcelWorksheet> nameToSheet, string rowName, string colName)
        {
            // Throws KeyNotFoundException for an unknown sheet; GetUnFolded checks the key before
            // calling.
            ExcelWorksheet sheet = nameToSheet[sheetname];
            int row = -1, column = -1;
            // Quotes are removed from the row label so a label written in quotes matches the bare
            // cell text; colName is compared as given.
            rowName = rowName.Replace("\"", "");
            bool isfinded = false;

            // First pass: scan row by row for a 行次 cell (spaces ignored) and look downward in its
            // column for the row label. A 行次 cell with no matching label below lets the scan
            // continue to the next one.
            string matchStr = "行次";
            for (int i = 0; i < sheet.Rows.Count; i++)
            {
                if (isfinded)
                    break;
                for (int j = 0; j < sheet.Columns.Count; j++)
                {
                    if (isfinded)
                        break;
                    if (sheet.Rows[i].Cells[j].Value != null && sheet.Rows[i].Cells[j].Value.ToString().Replace(" ", "") == matchStr)
                    {
                        for (int k = i + 1; k < sheet.Rows.Count; k++)
                        {
                            if (sheet.Rows[k].Cells[j].Value != null && sheet.Rows[k].Cells[j].Value.ToString().Trim() == rowName)
                            {
                                row = k;
                                isfinded = true;
                                break;
                            }
                        }
                    }
                }
            }

            isfinded = false;
            // Second pass: the same search for a 栏次 cell, then along its row to the right for the
            // column label.
            matchStr = "栏次";
            for (int i = 0; i < sheet.Rows.Count; i++)
            {
                if (isfinded)
                    break;
                for (int j = 0; j < sheet.Columns.Count; j++)
                {
                    if (isfinded)
                        break;
                    if (sheet.Rows[i].Cells[j].Value != null && sheet.Rows[i].Cells[j].Value.ToString().Replace(" ", "") == matchStr)
                    {
                        for (int k = j + 1; k < sheet.Columns.Count; k++)
                        {
                            if (sheet.Rows[i].Cells[k].Value != null && sheet.Rows[i].Cells[k].Value.ToString().Trim() == colName)
                            {
                                column = k;
                                isfinded = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Either index stays -1 when its label is not found, and GetUnFolded writes that -1
            // into the formula unchanged.
            return Tuple.Create(row, column);
        }

        /// <summary>
        /// 得到数据起点
        /// </summary>
        /// <param name="sheetname"></param>
        /// <returns></returns>
        Tuple<int, int> GetDataStartPosition(string sheetname, Dictionary<string, ExcelWorksheet> nameToSheet)
        {
            // Finds the first 栏次 cell and, to its right in the same row, the first cell reading 1.
            // It returns that row and the column just before it, so adding a column number n lands
            // on the nth numbered column; e.g. 栏次 at row 4 and '1' at column 3 give (4, 2).
            string matchStr = "栏次";
            ExcelWorksheet sheet = nameToSheet[sheetname];

            for (int i = 0; i < sheet.Rows.Count; i++)
            {
                for (int j = 0; j < sheet.Columns.Count; j++)
                {
                    if (sheet.Rows[i].Cells[j].Value != null && sheet.Rows[i].Cells[j].Value.ToString().Replace(" ", "") == matchStr)
                    {
                        for (int k = j + 1; k < sheet.Columns.Count; k++)
                        {
                            if (sheet.Rows[i].Cells[k].Value != null && sheet.Rows[i].Cells[k].Value.ToString().Trim() == "1")
                            {
                                return Tuple.Create(i, k - 1);
                            }
                        }
                    }
                }
            }
            // (-1, -1) when no such header exists, which GetUnFolded turns into column c-1, and
            // row 0 for 合计.
            return Tuple.Create(-1, -1);
        }

        /// <summary>
        /// Expands one sheet term such as 'F01_(3-5,2+4)' into a signed sum of single cells, one
        /// per row-column pair.
        /// </summary>
        string GetUnFolded(string content, string curOperate, Dictionary<string, ExcelWorksheet> nameToSheet)
        {
            // Greedy \w also matches '_' and then backtracks to the last underscore before the
            // parenthesis, so 'F01_(3,2)' yields 'F01_' and a name with inner underscores keeps
            // them.
            Regex regex = new Regex("^(?<StNo>(\\w|_)+)_");
            Match match = regex.Match(content);
            string sheetName = match.Groups[0].Value;

            // An unknown or unmatched sheet name drops the whole term.
            if (!nameToSheet.ContainsKey(sheetName.TrimEnd('_')))
            {
                return string.Empty;
            }

            Tuple<int, int> p = GetDataStartPosition(sheetName.TrimEnd('_'), nameToSheet);
            // After the sheet prefix and parentheses are removed, the part before the comma lists
            // rows and the part after lists columns; a term without a comma makes rowColumns[1]
            // throw.
            List<string> rowColumns = content.Replace(sheetName, "")
                .Replace("(", "")
                .Replace(")", "")
                .Split(new char[] { ',' })
                .ToList();
            // Each label is paired with the operator before it, and the first label is taken as
            // positive.
            List<string> rows = rowColumns[0].Split(new char[] { '-', '+' }).ToList();
            List<string> rowOperators = GetOperators(rowColumns[0]);
            List<string> columns = rowColumns[1].Split(new char[] { '-', '+' }).ToList();
            List<string> columnOperators = GetOperators(rowColumns[1]);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < rows.Count; i++)
            {
                string r = rows[i];
                string rop = i == 0 ? "+" : rowOperators[i - 1];
                for (int j = 0; j < columns.Count; j++)
                {
                    string c = columns[j];
                    string cop = j == 0 ? "+" : columnOperators[j - 1];
                    // The cell's sign is the product of the row sign, the column sign and the term
                    // sign. Trace for term sign '-' and 'F01_(3-5,2)': row 3 gives '+' then flips
                    // to '-'; row 5 gives '-' then flips to '+', so the result is -row3 + row5.
                    string curop = rop == cop ? "+" : "-";
                    curop = curop == curOperate ? "+" : "-";
                    string x, y;

                    //特殊处理
                    if (sheetName.TrimEnd('_') != "F01" && sheetName.TrimEnd('_') != "CS03")
                    {
                        // For sheets other than F01 and CS03, the row label is copied as written,
                        // except that a 合计 row maps to the row after the 栏次 header. The column
                        // number is offset from the data start, e.g. start (4, 2) and column 2
                        // give 4. A non-numeric column label makes Convert.ToInt32 throw.
                        x = r.Contains("合计") ? (p.Item1 + 1).ToString() : r;
                        y = (Convert.ToInt32(c) + p.Item2).ToString();
                    }
                    else
                    {
                        // F01 and CS03 are resolved by looking up both labels under their 行次 and
                        // 栏次 headers, giving zero-based sheet indices.
                        Tuple<int, int> p2 = GetDataStartPosition(sheetName.TrimEnd('_'), nameToSheet, r, c);
                        x = p2.Item1.ToString();
                        y = p2.Item2.ToString();
                    }

                    // Produces e.g. '-sheetF01_5,4'; sheetName still ends in '_', which separates
                    // it from the row.
                    string actStr = string.Format("{0}sheet{1}{2},{3}", curop, sheetName, x, y);
                    sb.Append(actStr);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 得到运算符
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        List<string> GetOperators(string content)
        {
            // Collects every + and - in order, so ops[i-1] is the operator in front of the ith
            // piece of a Split on the same characters.
            List<string> ops = new List<string>();
            foreach (char c in content)
            {
                if (c == '-' || c == '+')
                    ops.Add(c.ToString());
            }
            return ops;
        }
    }
}
