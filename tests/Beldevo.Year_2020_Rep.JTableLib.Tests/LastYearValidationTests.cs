/*
 * Exercises pre-save validation, reading last year's data, importing last-year packages and the
 * year-on-year comparison against temporary SQLite files. Table builds a one-row unit table, and
 * Package zips it together with an info.xml. The imported last-year database is then read back
 * through setting_jbdbyy, through JTableLastYearComparer, or directly through Query. Validate runs
 * JTableValidate with or without last year's data, and the tests read the stored tips from the
 * validtip table. The Singletons collection keeps these tests from running at the same time as
 * other tests that change the same singletons.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.DataTransService;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// 保存前校验 (validate.xml)、上年数据 (setting_jbdbyy.xml)、上年数据包、与上年对比
    /// </summary>
    [Collection("Singletons")]
    public class LastYearValidationTests : TempDatabaseTest
    {
        /// <summary>
        /// Table writes this DWDM and the value 211 into every row, and the first test expects 211
        /// back in the stored tip.
        /// </summary>
        private readonly JTableSetting _Setting = new JTableSetting { DWDM = "4401030001", LSGXDM = 11, XXLBDM = 211 };

        public LastYearValidationTests()
        {
            ConnectionManager.Instance.DataBaseOption = DataBaseOptions.SQLiteDB;
            // The base class gives each test instance its own folder, so unit.db3 is always a new
            // file for that test.
            UseDatabase("unit.db3");
        }

        public override void Dispose()
        {
            // ComparSetting lives on the UserContext singleton. It is cleared before the folder is
            // deleted so that no later test sees a path into the removed folder.
            UserContext.Instance.ComparSetting = null;
            base.Dispose();
        }

        /// <summary>单位的一行: 键列 + 数据列 (列名=值)</summary>
        private DataTable Table(string name, params object[] columnValues)
        {
            var table = new DataTable(name);
            var values = new List<object> { _Setting.DWDM, (short)211, (short)0, 0 };
            foreach (var column in new[] { "dwdm", "zxxcfxxlb", "gjcf", "reserved" })
                table.Columns.Add(column, values[table.Columns.Count].GetType());
            // columnValues must alternate name and value; an odd count fails at i + 1. For
            // example, Table("j1_1", "j_sl_jgs", 0) gives five columns and the row (DWDM, 211, 0,
            // 0, 0.0).
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                table.Columns.Add((string)columnValues[i], typeof(double));
                values.Add(Convert.ToDouble(columnValues[i + 1]));
            }
            table.Rows.Add(values.ToArray());
            return table;
        }

        private static DataSet Set(params DataTable[] tables)
        {
            var ds = new DataSet();
            ds.Tables.AddRange(tables);
            return ds;
        }

        private string Package(DataTable table, string year = "2019", string dqdm = "440103")
        {
            string zipPath = Path.Combine(folder, "last.zip");
            // ZipFile.Open in Create mode does not overwrite an existing last.zip. A second
            // Package call in the same test therefore needs the first zip deleted, as is done
            // before the j1_1 package below.
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (var stream = zip.CreateEntry("info.xml").Open())
                    new XElement("info", new XElement("Year", year), new XElement("XXDM", _Setting.DWDM), new XElement("DQDM", dqdm), new XElement("AccountType", 0)).Save(stream);
                using (var stream = zip.CreateEntry(table.TableName + ".xml").Open())
                    table.WriteXml(stream, XmlWriteMode.WriteSchema);
            }
            return zipPath;
        }

        private static DataTable Query(string dbFile, string sql)
        {
            // Opens a separate connection straight to the given file, bypassing ConnectionManager,
            // so that a database other than the current one can be inspected.
            using (var connection = new SqliteConnection("Data Source=" + dbFile))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                var table = new DataTable();
                table.Load(command.ExecuteReader());
                return table;
            }
        }

        private static bool Validate(DataSet ds, DataSet lastYear, JTableSetting setting, int mode = 1)
        {
            // SetAllCanRun is called before every run. The overload that takes last year's data is
            // used only when lastYear is not null, and mode defaults to 1.
            JTableFormulaQueue.Instance.SetAllCanRun();
            return lastYear == null ? new JTableValidate().ValidateAndSaveModelValidtipList(ds, setting, mode)
                : new JTableValidate().ValidateAndSaveModelValidtipList(ds, lastYear, setting, mode);
        }

        [Fact]
        public void Validate_StoresOneTipPerFailure_AndCleanDataPasses()
        {
            var ds = Set(Table("j1_1", "j_sl_jgs", 0), Table("j1_2", "j_bnsr_zj", 100, "j_bnsr_fczzxz", 20));
            // j_sl_jgs = 0 is the only failing value, so exactly one tip is stored, carrying the
            // table.field name, the message and the row's zxxcfxxlb.
            Assert.False(Validate(ds, null, _Setting));
            var tips = DataBaseHelper.ExecuteDataTable("select * from validtip where dwdm=@p0", _Setting.DWDM);
            Assert.Single(tips.Rows);
            Assert.Equal("j1_1.j_sl_jgs", tips.Rows[0]["cellfield"]);
            Assert.Equal("机构数应大于等于1", tips.Rows[0]["message"]);
            Assert.Equal(211, Convert.ToInt32(tips.Rows[0]["zxxcfxxlb"]));

            ds.Tables["j1_1"].Rows[0]["j_sl_jgs"] = 1.0;
            Assert.True(Validate(ds, null, _Setting));
            // A passing run leaves validtip empty, so the tips from the earlier failing run for
            // this unit are removed as well.
            Assert.Empty(DataBaseHelper.ExecuteDataTable("select * from validtip").Rows);

            // 隶属关系 14 的单位 j_bnsr_fczzxz 须为 0
            var setting14 = new JTableSetting { DWDM = _Setting.DWDM, LSGXDM = 14, XXLBDM = 211 };
            // The same data fails only because LSGXDM is now 14, and the single tip names
            // j_bnsr_fczzxz, whose value is 20.
            Assert.False(Validate(ds, null, setting14));
            Assert.Equal("j1_2.j_bnsr_fczzxz", DataBaseHelper.ExecuteDataTable("select cellfield from validtip").Rows.Cast<DataRow>().Single()[0]);

            // 本次数据中没有的非同级拆分表 (F表) 中单位的残留数据被删除
            DataBaseHelper.ExecuteNonQuery("create table if not exists j1_2f(dwdm, j_bnsr_zj); insert into j1_2f(dwdm, j_bnsr_zj) values('" + _Setting.DWDM + "', 5)");
            // j1_2f is created by hand with only dwdm and j_bnsr_zj. RemoveFTableData then runs
            // after a validation on the same instance and must empty j1_2f, because ds has no such
            // table.
            var validate = new JTableValidate();
            validate.ValidateAndSaveModelValidtipList(ds, _Setting, 1);
            validate.RemoveFTableData(_Setting.DWDM);
            Assert.Empty(DataBaseHelper.ExecuteDataTable("select * from j1_2f").Rows);
        }

        [Fact]
        public void Validate_WithLastYearData_ComparesOpeningWithLastYearClosing()
        {
            string lastDb = Path.Combine(folder, "datalastyear.db3");
            // The last-year database is a separate file filled from a package, and GetLastSql
            // reads it through the LastDataBase path in ModelComparedSetting.
            new JTableExport(true, false, null).ImportData(Package(Table("j2_1", "j_sl_nmxss", 100, "j_sl_nmzzjzg", 10)), true, 0, lastDb);
            var cmp = new ModelComparedSetting { LastDataBase = lastDb };
            var last = setting_jbdbyy.Instance.GetLastSql("j2_1", _Setting.DWDM, 211, cmp);
            Assert.Equal(100.0, Convert.ToDouble(last.Tables["j2_1"].Rows[0]["j_sl_nmxss"]));

            var ds = Set(Table("j2_1", "j_sl_jgs", 1, "j_sl_ncxss", 90, "j_sl_nmxss", 95, "j_sl_nczzjzg", 10));
            // An opening value of 90 against last year's closing value of 100 gives one tip;
            // changing the opening value to 100 makes the next run pass.
            Assert.False(Validate(ds, last, _Setting));
            Assert.Equal("年初学生数应等于上年年末学生数", DataBaseHelper.ExecuteDataTable("select message from validtip").Rows.Cast<DataRow>().Single()[0]);
            ds.Tables["j2_1"].Rows[0]["j_sl_ncxss"] = 100.0;
            Assert.True(Validate(ds, last, _Setting));

            // 上年账套中还没有数据时返回空表 (JTableView 据此导入上年数据包)
            var empty = setting_jbdbyy.Instance.GetLastSql("j2_1", _Setting.DWDM, 211, new ModelComparedSetting { LastDataBase = Path.Combine(folder, "none.db3") });
            Assert.Empty(empty.Tables[0].Rows);
        }

        [Fact]
        public void LastYearPackage_IsVerifiedAndImported()
        {
            string zip = Package(Table("j2_1", "j_sl_nmxss", 100));
            // The package is accepted for "4401" and yields one entry carrying the year and unit
            // code from info.xml, while "45" yields none.
            var infos = ZipFileModel.VerifySBZip(new[] { zip }, "4401");
            Assert.Equal("2019", infos.Single().Year);
            Assert.Equal(_Setting.DWDM, infos[0].XXDM);
            Assert.Empty(ZipFileModel.VerifySBZip(new[] { zip }, "45"));

            string db = Path.Combine(folder, "datalastyear.db3");
            var export = new JTableExport(true, false, null);
            // DeleteFolder must succeed even before any import has extracted files.
            Assert.True(export.DeleteFolder());
            Assert.True(export.ImportData(infos[0].ZipPath, true, 0, db));
            // Importing the same package twice must still leave a single row for the unit, as the
            // query below checks.
            Assert.True(export.ImportData(infos[0].ZipPath, true, 0, db));
            var rows = Query(db, "select dwdm, j_sl_nmxss from j2_1");
            Assert.Single(rows.Rows);
            Assert.Equal(100.0, Convert.ToDouble(rows.Rows[0]["j_sl_nmxss"]));
            // The package was written with AccountType 0, and the import must fail when the 行政
            // account type is requested.
            Assert.False(export.ImportData(zip, true, (int)AccountTypeOptions.行政, db));

            // 保留解压文件时, 下一个数据包只导入它自己的表
            var keep = new JTableExport(true, true, null);
            // This export keeps its extracted files. Deleting the zip afterwards lets Package
            // create last.zip again in the same folder.
            keep.ImportData(zip, true, 0, db);
            File.Delete(zip);
            string other = Path.Combine(folder, "other.db3");
            keep.ImportData(Package(Table("j1_1", "j_sl_jgs", 4)), true, 0, other);
            keep.DeleteFolder();
            // other.db3 must hold only j1_1, so the j2_1 files left over from the earlier import
            // are not imported a second time.
            Assert.Equal(new[] { "j1_1" }, Query(other, "select name from sqlite_master where type='table'").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Fact]
        public void Comparer_FillsLastYearValues_AndGivesPercentText()
        {
            string db = Path.Combine(folder, "datalastyear.db3");
            new JTableExport(true, false, null).ImportData(Package(Table("j1_1", "j_sl_jgs", 4)), true, 0, db);
            UserContext.Instance.ComparSetting = new ModelComparedSetting { LastDataBase = db };
            var comparer = new JTableLastYearComparer();
            Assert.True(comparer.isHavedSetting());
            comparer.Load(_Setting, new[] { "j1_1" });
            var list = new List<ModelJTableCompareData> { new ModelJTableCompareData { ColumnName = "j_sl_jgs", LastColumnName = "j_sl_jgs", CurrentYearValue = 5 } };
            var item = new JTableSettingItem { Sign = "j1_1", DataTableName = "j1_1", zxxcfxxlb = 211 };
            // Last year's stored j_sl_jgs is 4, and the comparer writes it into StrLastYearValue
            // as the text "4".
            comparer.CompareColumn(list, item, null, 5, null);
            Assert.Equal("4", list[0].StrLastYearValue);
            // (5 - 4) / 4 = 25% is returned as "25.00". A last-year value of 0 with a non-zero
            // current value gives CanNotCompare, 0 against 0 gives "0.00", and an empty last-year
            // value gives an empty string.
            Assert.Equal("25.00", comparer.ComparLastAndCurrent(list[0].StrLastYearValue, "5"));
            Assert.Equal(JTableLastYearComparer.CanNotCompare, comparer.ComparLastAndCurrent("0", "5"));
            Assert.Equal("0.00", comparer.ComparLastAndCurrent("0", "0"));
            Assert.Equal(string.Empty, comparer.ComparLastAndCurrent("", "5"));

            // Setting LastDataBase to this text makes isHavedSetting false even though the
            // comparer has already loaded data.
            UserContext.Instance.ComparSetting.LastDataBase = "无上年账套";
            Assert.False(comparer.isHavedSetting());
        }
    }
}
