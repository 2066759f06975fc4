/*
 * Tests JTableCollection with hand-built reporter and mapping fixtures instead of the shipped
 * configuration. In mode 2, Spliter keeps the entered part values and rewrites the whole as their
 * sum. CheckReporter picks a reporter from the school type and region code. Get expands each
 * reporter table into one item per part code, with read-only flags and a child item for the
 * non-same-level (gjcf) table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    public class JTableCollectionTests
    {
        /// <summary>
        /// Three tables; only the third is flagged IsGJCF, which is what makes Get give its items a
        /// child.
        /// </summary>
        private static ModelReporter Reporter()
        {
            var reporter = new ModelReporter() { Sign = Reporters.区县表1 };
            reporter.Tables.Add(new ModelReporterItem() { Sign = "j2_1", Name = "人员情况表", DataTableName = "j2_1" });
            reporter.Tables.Add(new ModelReporterItem() { Sign = "j2_2", Name = "收入情况表", DataTableName = "j2_2" });
            reporter.Tables.Add(new ModelReporterItem() { Sign = "j2_2gjcf", Name = "非同级拆分", DataTableName = "j2_2gjcf", IsGJCF = true });
            return reporter;
        }

        /// <summary>
        /// Mappings exist only for j2_1 and j2_2; the gjcf table has none. Data cells are writable,
        /// while j2_2's zxxcfxxlb is read-only and is not a data cell.
        /// </summary>
        private static List<ModelJTableMapping> Mappings()
        {
            var j2_1 = new ModelJTableMapping() { Sign = "j2_1" };
            foreach (string c in new[] { "j_xs_nc", "j_xs_nm", "j_sl_ncxx", "j_sl_nmxx", "j_sl_nccz", "j_sl_nmcz" })
                j2_1.Items.Add(new ModelJTableMappingItem() { DataColumnName = c, IsDataCell = true, DataOption = ReadWriteOptions.Write });
            var j2_2 = new ModelJTableMapping() { Sign = "j2_2" };
            j2_2.Items.Add(new ModelJTableMappingItem() { DataColumnName = "zxxcfxxlb", DataOption = ReadWriteOptions.Read });
            j2_2.Items.Add(new ModelJTableMappingItem() { DataColumnName = "j_bnsr_hj", IsDataCell = true, DataOption = ReadWriteOptions.Write });
            return new List<ModelJTableMapping>() { j2_1, j2_2 };
        }

        /// <summary>
        /// 一行一张表, 如 JTableAutoSpliter 传入的那样
        /// </summary>
        private static DataTable Row(string name, short zxxcfxxlb, short gjcf, params object[] columnValues)
        {
            // Key columns use short and int types, so readers must cast to short. RecordID is
            // fixed at 9, and columnValues holds name/value pairs, so its length must be even or
            // the value lookup runs past the end.
            var t = new DataTable(name);
            t.Columns.Add("dwdm", typeof(string));
            t.Columns.Add("xxlbdm", typeof(short));
            t.Columns.Add("zxxcfxxlb", typeof(short));
            t.Columns.Add("gjcf", typeof(short));
            t.Columns.Add("reserved", typeof(int));
            t.Columns.Add("RecordID", typeof(long));
            DataRow r = t.NewRow();
            r["dwdm"] = "4101"; r["xxlbdm"] = (short)414; r["zxxcfxxlb"] = zxxcfxxlb; r["gjcf"] = gjcf; r["reserved"] = 0; r["RecordID"] = 9L;
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                t.Columns.Add((string)columnValues[i], typeof(long));
                r[(string)columnValues[i]] = Convert.ToInt64(columnValues[i + 1]);
            }
            t.Rows.Add(r);
            return t;
        }

        private static JTableSetting School(short xxlbdm, string dqdm)
        {
            return new JTableSetting() { DWDM = "4101", DQDM = dqdm, XXLBDM = xxlbdm, XXLB = "学校" };
        }

        /// <summary>
        /// Rows are matched on both part code and gjcf, because a gjcf table can share a part code
        /// with an ordinary one.
        /// </summary>
        private static long Value(DataTable[] datas, string table, short zxxcfxxlb, short gjcf, string column)
        {
            return datas.Where(t => t.TableName == table).SelectMany(t => t.Rows.Cast<DataRow>())
                .Single(r => (short)r["zxxcfxxlb"] == zxxcfxxlb && (short)r["gjcf"] == gjcf).Field<long>(column);
        }

        [Fact]
        public void Mode2_KeepsEnteredPartsAndWholeIsTheirSum()
        {
            // Worked example: the whole is entered as 1 and the parts as 400 and 250. After
            // Spliter the whole must be 400 + 250 = 650, and the primary part stays 400.
            var datas = new[] { Row("j2_2", 414, 0, "j_bnsr_hj", 1), Row("j2_2", 61, 0, "j_bnsr_hj", 400), Row("j2_2", 413, 0, "j_bnsr_hj", 250) };
            bool ok = new JTableCollection().Spliter(Reporter(), School(414, "410102"), new ModelJTableDataState() { ZXXCFMode = 2 }, Mappings(), datas);

            Assert.True(ok);
            Assert.Equal(650, Value(datas, "j2_2", 414, 0, "j_bnsr_hj"));
            Assert.Equal(400, Value(datas, "j2_2", 61, 0, "j_bnsr_hj"));
        }

        [Fact]
        public void CheckReporterAndGet_CombinedSchoolInCity()
        {
            var collection = new JTableCollection();
            JTableSetting setting = School(414, "410100");
            var items = collection.Get(Reporter(), setting, new ModelJTableDataState() { ZXXCFMode = 1 });

            // A combined school (414) in region 410100 maps to 市级表1, while a primary school (61)
            // with no region gets None.
            Assert.Equal(Reporters.市级表1, collection.CheckReporter(setting));
            Assert.Equal(Reporters.None, collection.CheckReporter(School(61, "")));
            // Three tables times three part codes gives nine items, ordered by part (414, 61, 413)
            // and by table within each part. In mode 1 only the whole's items are editable, and
            // part items get a suffix such as (初中) in their name.
            Assert.Equal(new short[] { 414, 414, 414, 61, 61, 61, 413, 413, 413 }, items.Select(i => i.zxxcfxxlb).ToArray());
            Assert.Equal(new[] { "j2_1", "j2_2", "j2_2gjcf" }, items.Take(3).Select(i => i.Sign).ToArray());
            Assert.Equal(new[] { false, false, false, true, true, true, true, true, true }, items.Select(i => i.ReadOnly).ToArray());
            Assert.Equal("人员情况表(初中)", items[6].Name);
            // Item 5 is the gjcf table for part 61. It is a gjcf parent whose Child is the
            // j2_2gjcf data table with the same part code, and the child is not a parent itself.
            JTableSettingItem gjcf = items[5];
            Assert.True(gjcf.IsGJCFParent);
            Assert.Equal("j2_2gjcf", gjcf.Child.DataTableName);
            Assert.Equal(61, gjcf.Child.zxxcfxxlb);
            Assert.False(gjcf.Child.IsGJCFParent);
            // Items for printing are all read-only, whatever their editing flags in Get.
            Assert.All(collection.GetJBPrinter(Reporter(), setting, new ModelJTableDataState() { ZXXCFMode = 1 }), i => Assert.True(i.ReadOnly));
        }
    }
}
