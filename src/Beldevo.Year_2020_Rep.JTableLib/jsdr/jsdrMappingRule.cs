/*
 * Each instance is one import mapping rule read from a GemBox spreadsheet row: target table, name,
 * target column, a "row,col" target coordinate, and a source expression. The constructor parses
 * the coordinate and, through ExprParser, the expression into JsExpr, a list of cell references
 * and operators. CalcSrcValue evaluates that list against worksheets looked up by name, using a
 * stack in postfix order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2020_Rep.JTableLib.jsdr
{
    public class jsdrMappingRule
    {
        /// <summary>
        /// Zero-based indices of the cells that make up a rule row.
        /// </summary>
        public static readonly int ColJyjfTable = 0;
        public static readonly int ColName = 1;
        public static readonly int ColJsSrc = 2;
        public static readonly int ColJyjfTar = 3;
        public static readonly int ColJyjfColumn = 4;

        public jsdrMappingRule(ExcelRow ruleRow)
        {
            this.JYJF_Table = ((ruleRow.Cells[ColJyjfTable].Value) ?? string.Empty).ToString();
            this.Name = ((ruleRow.Cells[ColName].Value) ?? string.Empty).ToString();
            this.jyjf_Column = ((ruleRow.Cells[ColJyjfColumn].Value) ?? string.Empty).ToString();
            // Example: "3,5" becomes Tuple(3,5); "3" or "3,5,7" throws, and so do non-numeric or
            // too-large parts, each rethrown as ArgumentException. Null cells read as "".
            string jigan = ((ruleRow.Cells[ColJyjfTar].Value) ?? string.Empty).ToString();
            string[] ja = jigan.Split(',');
            if (ja.Length == 2)
            {
                try
                {
                    this.jyjf_CellIndex = new Tuple<int, int>(int.Parse(ja[0]), int.Parse(ja[1]));
                }
                catch (FormatException)
                {
                    throw new ArgumentException("决算导入目的单元格坐标语法错误: " + jigan);
                }
                catch (OverflowException)
                {
                    throw new ArgumentException("决算导入目的单元格坐标值太大: " + jigan);
                }
            }
            else
            {
                throw new ArgumentException("决算导入目的单元格坐标语法错误: " + jigan);
            }

            // The source expression is parsed last, so a bad coordinate aborts construction before
            // the expression is parsed.
            this.parseSrcExpr(((ruleRow.Cells[ColJsSrc].Value) ?? string.Empty).ToString());
        }

        private void parseSrcExpr(string expr)
        {
            var parser = new ExprParser();
            JsExpr = parser.Parse(expr);
        }

        public double CalcSrcValue(Dictionary<string, ExcelWorksheet> sheets, out bool valid)
        {
            var stk = new Stack<double>();
            object raw;
            double convertedValue;
            foreach (var item in JsExpr)
            {
                if (item is JS_Cell)
                {
                    raw = ((JS_Cell)item).GetValue(sheets);
                    // An empty cell counts as 0 and never makes the result invalid.
                    if (raw == null) raw = 0;

                    if (raw is double) convertedValue = (double)raw;
                    else if (raw is int) convertedValue = (int)raw;
                    else if (raw is string)
                    {
                        string textraw = ((string)raw).Trim();

                        // Dash or "一" text, or blank text, marks the result invalid with 0 when
                        // JsExpr has fewer than three items, i.e. one bare cell; inside a formula
                        // it counts as 0.
                        if (textraw == "—" || textraw == "一")
                        {
                            if (JsExpr.Count < 3)
                            {
                                valid = false;
                                return 0.0;
                            }
                            else
                            {
                                convertedValue = 0.0;
                            }
                        }
                        else if (string.IsNullOrEmpty(textraw))
                        {
                            if (JsExpr.Count < 3)
                            {
                                valid = false;
                                return 0.0;
                            }
                            else
                            {
                                convertedValue = 0.0;
                            }
                        }
                        else if (!double.TryParse(textraw, out convertedValue))
                        {
                            throw new ArgumentException("解析决算Excel出错, 请检查Excel内容\n单元格:" + item.ToString());
                        }
                    }
                    else
                    {
                        // Any value other than double, int or string throws.
                        throw new ArgumentException("未处理的Excel数据类型");
                    }

                    stk.Push(convertedValue);
                }
                //计算栈
                else if (item is Operators)
                {
                    // The top of the stack is the right operand. Example: [A, B, Sub] with A=10
                    // and B=4 gives 6. Operators other than Add and Sub are skipped.
                    switch ((Operators)item)
                    {
                        case Operators.Add:
                            {
                                double b = stk.Pop(), a = stk.Pop();
                                stk.Push(a + b);
                                break;
                            }
                        case Operators.Sub:
                            {
                                double b = stk.Pop(), a = stk.Pop();
                                stk.Push(a - b);
                                break;
                            }
                        default:
                            break;
                    }
                }
            }

            // Exactly one value must remain. For example, two cells with no operator leave two and
            // throw; an operator with too few operands throws earlier, in Pop.
            if (stk.Count != 1)
                throw new ArgumentException("决算导入配置文件公式有错");

            valid = true;
            return stk.Pop();
        }

        public string JYJF_Table { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// JsExpr is replaced by each parseSrcExpr call and read by CalcSrcValue.
        /// </summary>
        public IList<object> JsExpr { get; private set; } //运算表达式: Cell, 二元运算符, ( )
        public Tuple<int, int> jyjf_CellIndex { get; private set; }
        public string jyjf_Column { get; private set; }
    }
}
