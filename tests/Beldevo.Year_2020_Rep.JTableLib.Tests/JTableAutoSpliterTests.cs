/*
 * Builds a one-unit DataSet from the 2020 mappings for a combined school and checks
 * JTableAutoSpliter in mode 1. The splitter adds part rows for 61 and 413 next to the 414 whole,
 * in proportion to student counts, and refuses to split when there are no students.
 */
using System;
using System.Data;
using System.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// JTableAutoSpliter 按 2020 报表配置把九年一贯制学校(414)拆成小学(61)、初中(413)
    /// </summary>
    [Collection("Singletons")]
    public class JTableAutoSpliterTests
    {
        /// <summary>
        /// Creates each table's schema from its 2020 mapping on first use. It then adds a
        /// whole-school row: both xxlbdm and zxxcfxxlb are 414, and gjcf is the given group.
        /// </summary>
        private static DataRow AddRow(DataSet ds, string sign, long gjcf)
        {
            if (!ds.Tables.Contains(sign))
                ds.Tables.Add(ReporterConfigratrue.MappingToDatatable(ReporterConfigratrue.GetMapping(2020, sign)));
            DataTable table = ds.Tables[sign];
            DataRow row = table.NewRow();
            row["dwdm"] = "4101"; row["xxlbdm"] = 414L; row["zxxcfxxlb"] = 414L; row["gjcf"] = gjcf; row["reserved"] = 0L; row["sourcedqdm"] = "410100";
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// 小学年初、年末各 xx 人, 初中各 cz 人; 收入 1000, 非同级拆分组 3 的补助 90
        /// </summary>
        private static DataSet UnitData(long xx, long cz)
        {
            UserContext.Instance.CurrentYear = 2020;
            var ds = new DataSet();
            DataRow j2_1 = AddRow(ds, "j2_1", 0);
            j2_1["j_sl_ncxx"] = xx; j2_1["j_sl_nmxx"] = xx; j2_1["j_sl_nccz"] = cz; j2_1["j_sl_nmcz"] = cz;
            j2_1["j_sl_ncxss"] = xx + cz; j2_1["j_sl_nmxss"] = xx + cz;
            AddRow(ds, "j2_2", 0)["j_bnsr_zj"] = 1000L;
            AddRow(ds, "j1_2f", 3)["j_bnsr_zj"] = 90L;
            return ds;
        }

        /// <summary>
        /// Single throws if the splitter produced no row, or more than one row, for the part code,
        /// so this also checks that each part appears exactly once.
        /// </summary>
        private static long Value(DataSet ds, string table, long zxxcfxxlb, string column)
        {
            return ds.Tables[table].Rows.Cast<DataRow>().Single(r => r.Field<long>("zxxcfxxlb") == zxxcfxxlb).Field<long>(column);
        }

        private static JTableSetting School()
        {
            return new JTableSetting() { DWDM = "4101", DQDM = "410102", XXLBDM = 414 };
        }

        [Fact]
        public void Split_Mode1_PartRowsAreProportionalAndSumToWhole()
        {
            // Worked example: 30 primary and 15 junior students make 45. Income 1000 × 30/45 =
            // 666.67, expected as 667, and junior gets 333, so the parts still add up to 1000. The
            // subsidy of 90 splits into 60 and 30, and every subsidy row keeps gjcf group 3.
            DataSet ds = UnitData(30, 15);
            bool ok = new JTableAutoSpliter().Split(School(), new ModelJTableDataState() { ZXXCFMode = 1 }, ds);

            Assert.True(ok);
            Assert.Equal(1000, Value(ds, "j2_2", 414, "j_bnsr_zj"));
            Assert.Equal(667, Value(ds, "j2_2", 61, "j_bnsr_zj"));
            Assert.Equal(333, Value(ds, "j2_2", 413, "j_bnsr_zj"));
            Assert.Equal(60, Value(ds, "j1_2f", 61, "j_bnsr_zj"));
            Assert.Equal(30, Value(ds, "j1_2f", 413, "j_bnsr_zj"));
            Assert.All(ds.Tables["j1_2f"].Rows.Cast<DataRow>(), r => Assert.Equal(3L, r.Field<long>("gjcf")));
            Assert.Equal(45, Value(ds, "j2_1", 61, "j_sl_nmxss") + Value(ds, "j2_1", 413, "j_sl_nmxss"));
        }

        [Fact]
        public void Split_Mode1_NoStudentsAtStartOrEnd_ReturnsFalse()
        {
            // With zero students there is no ratio to split by. Split returns false, and every
            // table still holds only its original whole row.
            DataSet ds = UnitData(0, 0);
            bool ok = new JTableAutoSpliter().Split(School(), new ModelJTableDataState() { ZXXCFMode = 1 }, ds);

            Assert.False(ok);
            Assert.All(ds.Tables.Cast<DataTable>(), t => Assert.Equal(1, t.Rows.Count));
        }
    }
}
