/*
 * Builds a final-accounts workbook in memory and writes a rules workbook, setting_jsdr.xlsx, to
 * the temp folder. Constructing JSDR must write setting_jsdrformal.xlsx with each formula unfolded
 * into sheet_row,column references, which jsdrMappingRule then evaluates. BatchImport must write
 * one unit's rows into the listed tables from school info and rule values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.JTableLib.jsdr;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using GemBox.Spreadsheet;
using Microsoft.Data.Sqlite;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// 决算规则表预处理与批量导入: 规则表与决算表都由测试写入临时目录
    /// </summary>
    [Collection("Singletons")]
    public class JsdrImportTests : TempDatabaseTest
    {

        /// <summary>
        /// Strings become text cells and other values become numbers. A null creates no cell, which
        /// leaves the gaps that label lookups must skip.
        /// </summary>
        private static void SetRow(ISheet sheet, int row, int column, params object[] values)
        {
            IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is string) r.CreateCell(column + i).SetCellValue((string)values[i]);
                else if (values[i] != null) r.CreateCell(column + i).SetCellValue(Convert.ToDouble(values[i]));
            }
        }

        /// <summary>
        /// 决算表: Z01 栏次在第4行(从第2列起为栏1), 合计行为第5行; F01 以行次/栏次标签定位
        /// </summary>
        private static ExcelFile FinalAccounts()
        {
            // The workbook is written with NPOI and reloaded with GemBox. The stream is left open
            // and rewound to 0 so GemBox reads it from the start.
            var book = new XSSFWorkbook();
            ISheet z01 = book.CreateSheet("Z01 收入支出决算表");
            // In Z01, column labels 1, 2 and 3 fall on zero-based columns 2, 3 and 4. The total
            // row is row 5 with 100, 30 and 20, and row 8 holds 30 and 2.5. In F01, the row
            // labelled "2" is row 4, with 5 and 9 under column labels 1 and 2.
            SetRow(z01, 4, 1, "栏 次", "1", "2", "3");
            SetRow(z01, 5, 2, 100, 30, 20);
            SetRow(z01, 8, 2, 30, 2.5);
            ISheet f01 = book.CreateSheet("F01 资产负债简表");
            SetRow(f01, 2, 0, "行次", "栏次", "1", "2");
            SetRow(f01, 3, 0, "1", null, 11);
            SetRow(f01, 4, 0, "2", null, 5, 9);
            var stream = new MemoryStream();
            book.Write(stream, true);
            stream.Position = 0;
            return ExcelFile.Load(stream, LoadOptions.XlsxDefault);
        }

        /// <summary>
        /// 源规则表 setting_jsdr.xlsx: 表, 名称, 决算公式, 目的单元格, 数据列
        /// </summary>
        private string SourceRules(params string[][] rules)
        {
            var book = new XSSFWorkbook();
            ISheet sheet = book.CreateSheet("jsdr");
            SetRow(sheet, 0, 0, "表", "名称", "决算公式", "目的单元格", "数据列");
            for (int i = 0; i < rules.Length; i++)
                SetRow(sheet, i + 1, 0, rules[i]);
            string dir = Path.Combine(folder, "jsdr");
            Directory.CreateDirectory(dir);
            using (FileStream file = File.Create(Path.Combine(dir, "setting_jsdr.xlsx")))
                book.Write(file, false);
            return Path.Combine(dir, "setting_jsdrformal.xlsx");
        }

        [Fact]
        public void JSDR_WritesFormalBookWithUnfoldedFormulas()
        {
            string formal = SourceRules(
                new[] { "j1_2", "一般公共预算教育经费", "sheetZ01_合计,(1+2)", "4,2", "j_bnsr_ybggysjbjszjf" },
                new[] { "j1_2", "本年收取学费", "sheetZ01_8行,1列-sheetF01_\"2\",(1+2)", "5,2", "j_bnsr_bnsjsqxf" },
                new[] { "j1_2", "决算表中没有的表", "sheetZ09_5,1", "6,2", "j_bnsr_fczzxz" });
            ExcelFile js = FinalAccounts();

            // The constructor does the rewriting. The third rule names Z09, which the workbook
            // lacks, so its formula cell comes out empty.
            new JSDR(formal, js);

            ExcelWorksheet rules = ExcelFile.Load(formal).Worksheets[0];
            Assert.Equal("sheetZ01_5,2+sheetZ01_5,3", rules.Rows[1].Cells[2].Value);
            Assert.Equal("sheetZ01_8,2-sheetF01_4,2-sheetF01_4,3", rules.Rows[2].Cells[2].Value);
            Assert.Null(rules.Rows[3].Cells[2].Value);

            var sheets = new Dictionary<string, ExcelWorksheet>();
            foreach (ExcelWorksheet st in js.Worksheets)
                sheets.Add(st.Name.Split(' ')[0], st);
            bool valid;
            // Worked values: total row, labels 1 and 2 gives 100 + 30 = 130. Row 8, label 1 is 30,
            // minus F01 row "2" labels 1 and 2 (5 + 9), gives 16.
            Assert.Equal(130.0, new jsdrMappingRule(rules.Rows[1]).CalcSrcValue(sheets, out valid));
            Assert.Equal(16.0, new jsdrMappingRule(rules.Rows[2]).CalcSrcValue(sheets, out valid));
        }

        [Fact]
        public void BatchImport_InsertsUnitAndUpdatesRuleValues()
        {
            UseDatabase("D1_2020.db3");
            string formal = SourceRules(
                new[] { "j1_2", "一般公共预算教育经费", "sheetZ01_合计,(1+2)", "4,2", "j_bnsr_ybggysjbjszjf" },
                new[] { "j1_2", "非同级财政补助收入", "sheetZ01_合计,3", "6,2", "j_bnsr_fczzxz" },
                new[] { "j1_1", "年末危房面积", "sheetZ01_8,2", "8,2", "j_sl_nmwfmj" },
                new[] { "j2_2", "不导入的表", "sheetZ01_合计,1", "4,2", "j_bnsr_ybggysjbjszjf" });
            ExcelFile js = FinalAccounts();
            var school = new ModelSchoolInfo() { XXDM = "D1", DQDM = "110101", LSGXDM = 14, XXLBDM = 311, CXFLDM = 111, JGS = 3 };

            // Only j1_1 and j1_2 are imported, so the j2_2 rule is ignored and j2_2 stays empty.
            new JSDR(formal, js).BatchImport(js, new List<string> { "j1_1", "j1_2" }, school);

            var j1_1 = DataBaseHelper.ExecuteDataTable("SELECT * FROM j1_1 WHERE dwdm=@p0", "D1");
            Assert.Single(j1_1.Rows);
            // dqdm and j_sl_jgs come from the school info, not from rules. j_sl_nmwfmj gets 2.5
            // from row 8 under column label 2, stored as 250.
            Assert.Equal("110101", j1_1.Rows[0]["dqdm"]);
            Assert.Equal(3L, j1_1.Rows[0]["j_sl_jgs"]);
            Assert.Equal(250L, Convert.ToInt64(j1_1.Rows[0]["j_sl_nmwfmj"]));   // 分列 ×100
            var j1_2 = DataBaseHelper.ExecuteDataTable("SELECT * FROM j1_2 WHERE dwdm=@p0", "D1");
            Assert.Equal(130L, Convert.ToInt64(j1_2.Rows[0]["j_bnsr_ybggysjbjszjf"]));
            // The rule would read 20 from the total row under column label 3, yet 0 is expected
            // for a unit with LSGXDM 14.
            Assert.Equal(0L, Convert.ToInt64(j1_2.Rows[0]["j_bnsr_fczzxz"]));      // 隶属关系14: 事业内附属单位规则
            Assert.Equal(0L, DataBaseHelper.ExecuteScalar("SELECT COUNT(*) FROM j2_2"));
        }
    }
}
