// Stand-in for the in-house RulesEngine (RuleParser / ComputeExpression / Expression) used by
// JTableView.CellRules.cs for calculate rules and trigger conditions. Evaluation is handed to NCalc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using NCalcExpression = NCalc.Expression;

namespace RulesEngine
{
    /// <summary>A compiled formula, returned by <see cref="RuleParser.Compile"/>.</summary>
    public class Expression
    {
        internal Expression(NCalcExpression compiled)
        {
            Compiled = compiled;
        }

        internal NCalcExpression Compiled { get; }
    }

    /// <summary>Holds the parameter values a formula refers to (callers cast a RuleParser to it).</summary>
    public abstract class ComputeExpression
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sets the parameters: keys are "table.column" or plain names ("lsgxdm"); values are numbers as strings,
        /// possibly quoted ("\"14\"") or empty (→ 0). Non-numeric values are kept as strings.
        /// </summary>
        public void SetParameters(Dictionary<string, string> parameters)
        {
            _parameters.Clear();
            if (parameters == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                _parameters[pair.Key] = ToValue(pair.Value);
            }
        }

        protected object GetParameter(string name)
        {
            // Missing parameters resolve to 0.
            return _parameters.TryGetValue(name, out object value) ? value : 0d;
        }

        private static object ToValue(string text)
        {
            string s = (text ?? string.Empty).Trim();
            if (s.Length >= 2 && (s[0] == '"' || s[0] == '\'') && s[s.Length - 1] == s[0])
            {
                s = s.Substring(1, s.Length - 2).Trim();
            }
            if (s.Length == 0)
            {
                return 0d;
            }
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (object)s;
        }
    }

    /// <summary>Compiles and evaluates rule formulas such as "j1_1.a+j1_1.b*2" or "lsgxdm=14 and j1_1.a&lt;&gt;0".</summary>
    public class RuleParser : ComputeExpression
    {
        // String literals and [bracketed] names are left alone; dotted identifiers (table.column) become [table.column].
        private static readonly Regex Tokens = new Regex(
            @"'[^']*'|""[^""]*""|\[[^\]]*\]|(?<![\p{L}\p{N}_.])([\p{L}_][\p{L}\p{N}_]*(?:\.[\p{L}_][\p{L}\p{N}_]*)+)",
            RegexOptions.Compiled);

        /// <summary>Compiles a formula; returns null when it is empty or does not parse.</summary>
        public Expression Compile(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
            {
                return null;
            }
            string text = Tokens.Replace(formula, m => m.Groups[1].Success ? "[" + m.Groups[1].Value + "]" : m.Value);
            try
            {
                var compiled = new NCalcExpression(text, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
                if (compiled.HasErrors())
                {
                    return null;
                }
                // The expression belongs to this parser, so it reads this parser's parameters.
                compiled.EvaluateParameter += (name, args) => args.Result = GetParameter(name);
                return new Expression(compiled);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Evaluates a compiled formula with the current parameters: a number for calculations, a bool for
        /// conditions; null when <paramref name="expression"/> is null or evaluation fails.
        /// </summary>
        public object Execute(Expression expression)
        {
            if (expression == null)
            {
                return null;
            }
            try
            {
                return expression.Compiled.Evaluate();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
