/*
 * Validates the JTableSpliter items of the view model, checks a DataSet for rows that repeat a
 * key, and reacts to cell edits by running the copy, calculation and trigger rules of the reporter
 * configuration. VaildateJTableLogic runs three checks in a fixed order and stops at the first one
 * that fails, showing a message box and returning false. The cell-change handler always forwards
 * the edit to JTableCellValueChangedHandler first. For monitored edits it then works only on the
 * tables that share the edited table's zxxcfxxlb, and the characters in the edit's Tag choose
 * which rule groups run. Rule parameters are gathered into a name-to-text dictionary and evaluated
 * with RulesEngine's RuleParser, and writes made into other tables set IsDataCopy while they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using System.Windows.Markup;
using Beldevo.Year_2020_Rep.DataAccess;
using RulesEngine;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : UserControl
    {
        /// <summary>
        /// Returns true only when all three checks pass: spliters whose category is in GJCFXXLBS
        /// hold at least two settings, the settings with gjcf &gt;= 2 pair off, and the two
        /// category groups match for the current ZXXCFMode.
        /// </summary>
        public bool VaildateJTableLogic()
        {
            bool allSplit = true;
            JTableSettingItem unsplitSetting = null;
            // The first check only looks at spliters whose zxxcfxxlb is listed in
            // viewModel.GJCFXXLBS.
            var jts = viewModel.JTableFindAll((itor) =>
            {
                return itor is JTableSpliter
                    && viewModel.GJCFXXLBS.Contains(itor.Setting.zxxcfxxlb)
                    ;
            });

            for (int k = 0; k < jts.Count; k++)
            {
                var spliter = jts[k] as JTableSpliter;
                // A spliter in such a category with fewer than two settings has not been split.
                // Only the first one found is reported, by its Name.
                if (spliter.Settings.Count < 2)
                {
                    unsplitSetting = spliter.Setting;
                    allSplit = false;
                    break;
                }
            }
            if (!allSplit)
            {
                MessageBox.Show(string.Format("{0}中的非同级财政补助收入>0，需要点击“非同级拆分”按钮填报非同级财政补助收入、支出的明细情况。", unsplitSetting.Name));
                return false;
            }

            // Key1..Key5 hold SourceDQDM, SourceLSGXDM, Sign, zxxcfxxlb and Name, so the pairing
            // lookup and the error text both come from this one entry.
            var errors = new List<GenericKV<string, short, string, int, string>>();
            var spliters = viewModel.JTableFindAll((itor) =>
            {
                return itor is JTableSpliter;
            });
            for (int j = 0; j < spliters.Count; j++)
            {
                var spliter = spliters[j] as JTableSpliter;
                // Settings with gjcf >= 2 are paired off. A setting cancels an earlier unpaired
                // entry that has the same zxxcfxxlb, DQDM and LSGXDM but a different Sign, and
                // otherwise it waits in the list. For example, signs "a", "b" and "a" on the same
                // keys leave only the last "a" unpaired. Two equal signs never cancel each other.
                foreach (var splitSetting in spliter.Settings)
                {
                    if (splitSetting.gjcf >= 2)
                    {
                        var temp = errors.Find((itor) =>
                        {
                            return itor.Key4 == splitSetting.zxxcfxxlb
                            && itor.Key1 == splitSetting.SourceDQDM
                            && itor.Key2 == splitSetting.SourceLSGXDM
                            && itor.Key3 != splitSetting.Sign;
                        });
                        if (temp == null)
                        {
                            errors.Add(new GenericKV<string, short, string, int, string>(splitSetting.SourceDQDM, splitSetting.SourceLSGXDM, splitSetting.Sign, splitSetting.zxxcfxxlb, splitSetting.Name));
                        }
                        else
                        {
                            errors.Remove(temp);
                        }
                    }
                }
            }
            // Any entry still in the list has no partner, and every such name is listed in a
            // single message.
            if (errors.Count > 0)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var err in errors)
                {
                    sb.AppendFormat("\"{0}\"\n", err.Key5);
                }
                MessageBox.Show(sb.ToString() + "\n缺少对应的非同级");
                return false;
            }
            // The third check depends on the mode. In XX mode, the (DQDM, LSGXDM) pairs of
            // spliters in a category from xxlbdmNeedCF form the reference set, and every other
            // spliter must match one of those pairs. ZXX mode reverses the two groups. Any other
            // mode skips this check.
            if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
            {
                var ycs = new List<GenericKV<string, short>>();
                var ycdfs = viewModel.JTableFindAll((itor) =>
                {
                    return JTableZXXCFHelper.xxlbdmNeedCF.Contains(itor.Setting.zxxcfxxlb)
                     && itor is JTableSpliter;
                });
                foreach (var spliteritem in ycdfs)
                {
                    var spliter = spliteritem as JTableSpliter;
                    // The Exists test keeps each (DQDM, LSGXDM) pair in the set only once.
                    if (!ycs.Exists((itor) =>
                    {
                        return itor.Key1 == spliter.Setting.SourceDQDM && itor.Key2 == spliter.Setting.SourceLSGXDM;
                    }))
                    {
                        ycs.Add(new GenericKV<string, short>(spliter.Setting.SourceDQDM,spliter.Setting.SourceLSGXDM));
                    }
                }
                var ycfs = viewModel.JTableFindAll((itor) =>
                {
                    return !JTableZXXCFHelper.xxlbdmNeedCF.Contains(itor.Setting.zxxcfxxlb)
                     && itor is JTableSpliter;
                });
                foreach (var spliteritem in ycfs)
                {
                    var spliter = spliteritem as JTableSpliter;
                    // The first spliter with no matching pair ends the validation, and its
                    // category, area and department codes are shown in the message.
                    if (!ycs.Exists((itor) =>
                    {
                        return itor.Key1 == spliter.Setting.SourceDQDM && itor.Key2 == spliter.Setting.SourceLSGXDM;
                    }))
                    {
                        MessageBox.Show(string.Format("\"非同级拆分学校类别代码:{0},资金来源地区:{1},资金来源部门:{2}\"缺少对应的非同级拆分\n", spliter.Setting.zxxcfxxlb, spliter.Setting.SourceDQDM, spliter.Setting.SourceLSGXDM));
                        return false;
                    }
                }
            }
            else if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX)
            {
                var ycfs = new List<GenericKV<string, short>>();
                var ycfss = viewModel.JTableFindAll((itor) =>
                {
                    return !JTableZXXCFHelper.xxlbdmNeedCF.Contains(itor.Setting.zxxcfxxlb)
                     && itor is JTableSpliter;
                });
                foreach (var spliteritem in ycfss)
                {
                    var spliter = spliteritem as JTableSpliter;
                    // Here the reference set comes from spliters outside xxlbdmNeedCF, which is
                    // the reverse of the XX branch.
                    if (!ycfs.Exists((itor) =>
                    {
                        return itor.Key1 == spliter.Setting.SourceDQDM && itor.Key2 == spliter.Setting.SourceLSGXDM;
                    }))
                    {
                        ycfs.Add(new GenericKV<string, short>(spliter.Setting.SourceDQDM, spliter.Setting.SourceLSGXDM));
                    }
                }
                var ycdfs = viewModel.JTableFindAll((itor) =>
                {
                    return JTableZXXCFHelper.xxlbdmNeedCF.Contains(itor.Setting.zxxcfxxlb)
                      && itor is JTableSpliter;
                });
                foreach (var spliteritem in ycdfs)
                {
                    var spliter = spliteritem as JTableSpliter;
                    if (!ycfs.Exists((itor) =>
                    {
                        return itor.Key1 == spliter.Setting.SourceDQDM && itor.Key2 == spliter.Setting.SourceLSGXDM;
                    }))
                    {
                        MessageBox.Show(string.Format("\"非同级拆分学校类别代码:{0},资金来源地区:{1},资金来源部门:{2}\"缺少对应的非同级拆分\n", spliter.Setting.zxxcfxxlb, spliter.Setting.SourceDQDM, spliter.Setting.SourceLSGXDM));
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hides the data-comparison panel by collapsing the bound visibility property.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.JTableCompareDataVisiable = Visibility.Collapsed;
        }

        //检查重复
        void CheckRepeat(DataSet dataset)
        {
            // Looks for rows that share the same dwdm, gjcf, zxxcfxxlb and reserved values,
            // comparing them without regard to case. Each table keeps its own list of keys, so
            // only repeats within one table count.
            bool repeat = false;
            foreach (DataTable table in dataset.Tables)
            {
                var seenKeys = new List<string[]>();
                for (int j = 0; j < table.Rows.Count; j++)
                {
                    var dwdm = table.Rows[j].Get<string>("dwdm");
                    var gjcf = table.Rows[j].Get<string>("gjcf");
                    var zxxcfxxlb = table.Rows[j].Get<string>("zxxcfxxlb");
                    var reserved = table.Rows[j].Get<string>("reserved");
                    // The Exists scan compares every row with all earlier rows, so the work grows
                    // with the square of the row count. The break only leaves the current table,
                    // and the flag stays set while the other tables are scanned.
                    if (seenKeys.Exists((itor) =>
                    {
                        return String.Compare(itor[0], dwdm, true) == 0
                        && String.Compare(itor[1], gjcf, true) == 0
                        && String.Compare(itor[2], zxxcfxxlb, true) == 0
                        && String.Compare(itor[3], reserved, true) == 0;
                    }))
                    {
                        repeat = true;
                        break;
                    }
                    else
                    {
                        seenKeys.Add(new string[] { dwdm, gjcf, zxxcfxxlb, reserved });
                    }
                }
            }
            // When a repeat is found the data goes through OnlySave, and the information prompt
            // appears only if OnlySave returns true.
            if (repeat)
            {
                if (OnlySave())
                    MessageBox.Show("数据有重复,已自动选择数值较大数据并临时保存,请重新校验保存", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Handles a cell edit raised by a child table.
        /// </summary>
        private void ChildrenJTableCellValueChangedHandler(object sender, JTableCellValueChanged e)
        {
            // Every edit is forwarded, monitored or not, before any rule handling starts.
            JTableCellValueChangedHandler(e.Item.ExcelPosition, e.NewValue.ToString());
            if (!e.IsMonitor) return;
            // Edits in tables with gjcf >= 2 only show the notice, and no copy, calculation or
            // trigger rules run for them.
            if (e.Setting.gjcf >= 2)
            {
                MessageBox.Show("目前不支持拆分表处理", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ModelReporter config = JTableContext.Instance.ReporterSetting;
            // Collects every table with the same zxxcfxxlb as the edited one, including the edited
            // table itself. All rule reads and writes below stay inside this group.
            var sameZXXCFXXLBJTables = new List<IJTableBase>();
            var all = this.viewModel.JTables();
            for (int i = 0; i < all.Count; i++)
            {
                var jtable = all[i] as IJTableBase;
                if (jtable.Setting.zxxcfxxlb == e.Setting.zxxcfxxlb)
                {
                    sameZXXCFXXLBJTables.Add(jtable);
                }
            }
            // The Tag can hold more than one of '1', '2' and '3', and the matching rule groups
            // then run in that order: copy, calculation, trigger.
            string tag = e.Tag.ToString();
            //处理复制
            if (tag.Contains('1'))
            {
                var copys = config.Copys;
                for (int i = 0; i < copys.Count; i++)
                {
                    var item = copys[i];
                    // A copy rule applies when its FromTable and FromCell match the edited table's
                    // DataTableName and column name, ignoring case.
                    if (String.Compare(item.FromTable, e.Setting.DataTableName, true) == 0 && String.Compare(item.FromCell, e.Item.DataColumnName, true) == 0)
                    {
                        for (int j = 0; j < sameZXXCFXXLBJTables.Count; j++)
                        {
                            // The target values are passed to SetValue on every writable table in
                            // the group. IsDataCopy is set only while that call runs and is reset
                            // right after it.
                            if (!sameZXXCFXXLBJTables[j].Setting.ReadOnly)
                            {
                                sameZXXCFXXLBJTables[j].Setting.IsDataCopy = true;
                                // The new value must parse as a double. A positive Rate multiplies
                                // it, so 12.5 with Rate 100 writes 1250. A Rate of zero or less
                                // copies the value unchanged.
                                if (e.Item.Rate > 0)
                                {
                                    sameZXXCFXXLBJTables[j].SetValue(item.ToTable, item.ToCell, Double.Parse(e.NewValue.ToString()) * e.Item.Rate);
                                }
                                else
                                {
                                    sameZXXCFXXLBJTables[j].SetValue(item.ToTable, item.ToCell, Double.Parse(e.NewValue.ToString()));
                                }
                                sameZXXCFXXLBJTables[j].Setting.IsDataCopy = false;
                            }
                        }
                    }
                }
            }
            //==处理计算
            if (tag.Contains('2'))
            {
                var calculates = config.Calculates;
                if (calculates != null)
                {
                    foreach (var item in calculates)
                    {
                        bool containsParameter = false;
                        // A calculation runs only if one of its rule parameters is the edited
                        // cell, with table and cell compared without regard to case.
                        for (int j = 0; j < item.Rule.Parameters.Count; j++)
                        {
                            var param = item.Rule.Parameters[j];
                            if (String.Compare(param.Table, e.Setting.DataTableName, true) == 0 && String.Compare(param.Cell, e.Item.DataColumnName, true) == 0)
                            {
                                containsParameter = true;
                                break;
                            }
                        }
                        if (containsParameter)
                        {
                            var dic = new Dictionary<string, string>();
                            // The formula can read the LSGXDM setting through the parameter
                            // "lsgxdm", passed as a quoted string.
                            dic.Add("lsgxdm", string.Format("\"{0}\"", JTableContext.Instance.Setting.LSGXDM.ToString()));
                            for (int j = 0; j < item.Rule.Parameters.Count; j++)
                            {
                                ModelRuleParameter param = item.Rule.Parameters[j];
                                double val = 0;
                                // Each parameter is read from the first table in the group whose
                                // DataTableName matches param.Table. A missing table, null or
                                // DBNull gives 0. Every parameter is scaled by the edited item's
                                // Rate, not by a rate of its own.
                                var paramTable = sameZXXCFXXLBJTables.Find((itor2) =>
                                {
                                    return String.Compare(param.Table, itor2.Setting.DataTableName, true) == 0;
                                });
                                if (paramTable != null)
                                {
                                    var obj = paramTable.GetValue(param.Table, param.Cell);
                                    if (obj != null && obj != DBNull.Value)
                                    {
                                        if (e.Item.Rate > 0)
                                        {
                                            val = Double.Parse(obj.ToString()) * e.Item.Rate;
                                        }
                                        else
                                        {
                                            val = Convert.ToDouble(obj);
                                        }
                                    }
                                }
                                // Keys take the form "Table.Cell". Dictionary.Add throws on a
                                // repeated key, so each table and cell pair may appear only once
                                // among a rule's parameters.
                                dic.Add(string.Format("{0}.{1}", param.Table, param.Cell), val.ToString());
                            }
                            RuleParser ruleParser = new RuleParser();
                            ((ComputeExpression)ruleParser).SetParameters(dic);
                            // A null result from Compile is only logged, and nothing is written
                            // for that rule.
                            RulesEngine.Expression expression = ruleParser.Compile(item.Rule.Formula);
                            if (expression != null)
                            {
                                var res = ruleParser.Execute(expression);
                                double calculated = 0;
                                if (res != null)
                                {
                                    double data = 0;
                                    // A result that does not parse as a number becomes 0 and is
                                    // still written. Rounding keeps two decimals, away from zero,
                                    // so 0.125 gives 0.13 and -0.125 gives -0.13.
                                    Double.TryParse(res.ToString(), out data);
                                    calculated = Math.Round(data, 2, MidpointRounding.AwayFromZero);
                                }
                                // The target table is matched with ordinary case-sensitive
                                // equality, unlike the case-insensitive parameter lookups above.
                                var toTableItor = sameZXXCFXXLBJTables.Find((itor) => { return itor.Setting.DataTableName == item.ValueToTable; });
                                if (toTableItor != null && !toTableItor.Setting.ReadOnly)
                                {
                                    toTableItor.Setting.IsDataCopy = true;
                                    toTableItor.SetValue(item.ValueToTable, item.ValueToCell, calculated);
                                    toTableItor.Setting.IsDataCopy = false;
                                }
                            }
                            else
                            {
                                log.Error(String.Format("自动计算错误{0}", item.Rule.Formula));
                            }
                        }
                    }
                }
            }
            // Triggers use the same parameter matching and dictionary as calculations, but without
            // the "lsgxdm" entry.
            if (tag.Contains('3'))
            {
                var triggers = config.Triggers;
                if (triggers != null)
                {
                    ModelTrigger trigger = null;
                    for (int i = 0; i < triggers.Count; i++)
                    {
                        trigger = triggers[i];
                        bool containsParameter = false;
                        for (int j = 0; j < trigger.Rule.Parameters.Count; j++)
                        {
                            var param = trigger.Rule.Parameters[j];
                            if (String.Compare(param.Table, e.Setting.DataTableName, true) == 0 && String.Compare(param.Cell, e.Item.DataColumnName, true) == 0)
                            {
                                containsParameter = true;
                                break;
                            }
                        }
                        if (containsParameter)
                        {
                            var dic = new Dictionary<string, string>();
                            for (int j = 0; j < trigger.Rule.Parameters.Count; j++)
                            {
                                ModelRuleParameter param = trigger.Rule.Parameters[j];
                                double val = 0;
                                var paramTable = sameZXXCFXXLBJTables.Find((itor2) =>
                                {
                                    return String.Compare(param.Table, itor2.Setting.DataTableName, true) == 0;
                                });
                                if (paramTable != null)
                                {
                                    var obj = paramTable.GetValue(param.Table, param.Cell);
                                    if (obj != null && obj != DBNull.Value)
                                    {
                                        if (e.Item.Rate > 0)
                                        {
                                            val = Convert.ToDouble(obj) * e.Item.Rate;
                                        }
                                        else
                                        {
                                            val = Convert.ToDouble(obj);
                                        }
                                    }
                                }
                                dic.Add(string.Format("{0}.{1}", param.Table, param.Cell), val.ToString());
                            }
                            RuleParser ruleParser = new RuleParser();
                            ((ComputeExpression)ruleParser).SetParameters(dic);
                            RulesEngine.Expression expression = ruleParser.Compile(trigger.Rule.Formula);
                            var res = ruleParser.Execute(expression);
                            bool triggered = false;
                            if (res != null)
                            {
                                // The result counts as true only when its text parses as a boolean
                                // "True". Anything else, including a null result, gives false.
                                Boolean.TryParse(res.ToString(), out triggered);
                            }
                            // OnTriggerRaised is called for every trigger that references the
                            // edited cell, with both true and false outcomes, so the action can
                            // react to the condition being cleared as well as set.
                            this.OnTriggerRaised(e, trigger.Action, triggered);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies one cell to another inside the given table group. Source and target tables are
        /// matched by Setting.Sign with case-sensitive equality, not by DataTableName. A null list
        /// does nothing.
        /// </summary>
        private void ResetCellValue(List<IJTableBase> sameZXXCFXXLBJTables, String sourceTableName, String sourceCellName, String targetTableName, String targetCellName, int rate)
        {
            if (sameZXXCFXXLBJTables == null) return;
            for (int i = 0; i < sameZXXCFXXLBJTables.Count; i++)
            {
                if (sameZXXCFXXLBJTables[i].Setting.Sign != sourceTableName) continue;
                object obj = sameZXXCFXXLBJTables[i].GetValue(sourceTableName, sourceCellName);
                // A null source value leaves the targets as they are. Any other value must parse
                // as a double once converted to text.
                if (obj != null)
                {
                    for (int j = 0; j < sameZXXCFXXLBJTables.Count; j++)
                    {
                        // Every writable table whose Sign equals targetTableName receives the
                        // value. IsDataCopy is not set around these writes.
                        if (sameZXXCFXXLBJTables[j].Setting.Sign == targetTableName && !sameZXXCFXXLBJTables[j].Setting.ReadOnly)
                        {
                            // A positive rate scales the value, so 3 with rate 1000 writes 3000. A
                            // rate of zero or less copies the value as it is.
                            if (rate > 0)
                            {
                                sameZXXCFXXLBJTables[j].SetValue(targetTableName, targetCellName, Double.Parse(obj.ToString()) * rate);
                            }
                            else
                            {
                                sameZXXCFXXLBJTables[j].SetValue(targetTableName, targetCellName, Double.Parse(obj.ToString()));
                            }
                        }
                    }
                }
            }
        }
    }
}
