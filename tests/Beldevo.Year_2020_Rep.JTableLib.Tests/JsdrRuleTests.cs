/*
 * Tests jsdrMappingRule against a small final-accounts workbook that NPOI builds in memory and
 * GemBox reopens. FinalAccounts keys each sheet by its code, and RuleRow supplies one rule row.
 * The tests check the evaluated sum, the validity flag, the parsed target table and cell, and the
 * exceptions thrown for malformed rules.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.JTableLib.jsdr;
using GemBox.Spreadsheet;
using Xunit;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    public class JsdrRuleTests
    {
        /// <summary>
        /// 决算表: Z01 第12行第3列 = 10, F02 第5行第4列 = 4, 第6行第4列 = "—"
        /// </summary>
        private static Dictionary<string, ExcelWorksheet> FinalAccounts()
        {
            ExcelFile source = ExcelFile.Load(MakeBook(), LoadOptions.XlsxDefault);
            var sheets = new Dictionary<string, ExcelWorksheet>();
            foreach (ExcelWorksheet sheet in source.Worksheets)
                sheets.Add(sheet.Name.Split(' ')[0], sheet);
            return sheets;
        }

        private static System.IO.Stream MakeBook()
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var z01 = book.CreateSheet("Z01 收入支出决算表");
            z01.CreateRow(12).CreateCell(3).SetCellValue(10);
            var f02 = book.CreateSheet("F02 附表");
            f02.CreateRow(5).CreateCell(4).SetCellValue(4);
            f02.CreateRow(6).CreateCell(4).SetCellValue("—");
            var stream = new System.IO.MemoryStream();
            book.Write(stream, true);
            // The stream is rewound after writing so that ExcelFile.Load reads the workbook from
            // its start rather than from the end.
            stream.Position = 0;
            return stream;
        }

        private static ExcelRow RuleRow(string expr, string target)
        {
            ExcelFile rules = ExcelFile.Load(RuleBook(expr, target), LoadOptions.XlsxDefault);
            // Row 0 holds only the placeholder headers "h0" to "h4", so the rule is read from row
            // 1.
            return rules.Worksheets[0].Rows[1];
        }

        private static System.IO.Stream RuleBook(string expr, string target)
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet("rules");
            var header = sheet.CreateRow(0);
            var row = sheet.CreateRow(1);
            // The first test expects the first value as JYJF_Table and the fourth value, split at
            // the comma, as jyjf_CellIndex.
            string[] values = { "j1_2", "本年收入", expr, target, "j_bnsr_xxx" };
            for (int i = 0; i < values.Length; i++)
            {
                header.CreateCell(i).SetCellValue("h" + i);
                row.CreateCell(i).SetCellValue(values[i]);
            }
            var stream = new System.IO.MemoryStream();
            book.Write(stream, true);
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void CalcSrcValue_SumsAndSubtractsAcrossSheets()
        {
            // The expected 20 is Z01(12,3) = 10, plus F02(5,4) = 4, minus the same F02 cell 4,
            // plus Z01(12,3) = 10 again; the quoted row "5" must address the same cell as 5.
            var rule = new jsdrMappingRule(RuleRow("sheetZ01_12,3+sheetF02_\"5\",4-sheetF02_5,4+sheetZ01_12,3", "5,3"));
            bool valid;
            Assert.Equal(20.0, rule.CalcSrcValue(FinalAccounts(), out valid));
            Assert.True(valid);
            Assert.Equal("j1_2", rule.JYJF_Table);
            Assert.Equal(new Tuple<int, int>(5, 3), rule.jyjf_CellIndex);
        }

        [Fact]
        public void CalcSrcValue_DashInSingleCellRuleIsInvalid()
        {
            // F02 row 6, column 4 holds the text "—", which must clear the valid flag instead of
            // throwing.
            var rule = new jsdrMappingRule(RuleRow("sheetF02_6,4", "5,3"));
            bool valid;
            rule.CalcSrcValue(FinalAccounts(), out valid);
            Assert.False(valid);
        }

        [Fact]
        public void Rule_BadTargetOrExpressionThrows()
        {
            // A target with ";" instead of "," is rejected, and so is an expression that uses "*".
            Assert.Throws<ArgumentException>(() => new jsdrMappingRule(RuleRow("sheetZ01_12,3", "1;2")));
            Assert.Throws<ArgumentException>(() => new jsdrMappingRule(RuleRow("sheetZ01_12,3*2", "1,2")));
        }

        [Fact]
        public void JSDRLine_GetLineNumberKeepsConfiguredLine()
        {
            Assert.Equal(12, JSDRLine.Instance.GetLineNumber("Z01", 12));
        }
    }
}
