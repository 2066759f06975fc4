/*
 * Turns an expression of sheet cell references joined by +, - and parentheses into postfix order,
 * using an operator-precedence table. Parse gets each token from getToken and compares the stack
 * top with that token in matrix. While the relation is '>', it pops operators into the result. The
 * result holds JS_Cell objects and Operators.Add or Operators.Sub values, and malformed input
 * throws ArgumentException.
 */
using System;

using System.Collections.Generic;



using System.Text.RegularExpressions;




namespace Beldevo.Year_2020_Rep.JTableLib.jsdr

{
    public class ExprParser

    {

        public ExprParser()

        {

        }



        /// <summary>
        /// Each entry is stack top, incoming token, relation: '&lt;' shifts, '&gt;' reduces and '='
        /// marks a matched pair. A missing pair is a syntax error, for example two cells in a row
        /// (i,i).
        /// </summary>
        private static string[] _matrix = new string[]{

			"++>","+->","+(<","+)>","+i<",

			"-+>","-->","-(<","-)>","-i<",

			"(+<","(-<","((<","()=","(i<",

			")+>",")->","))>",

			"i+>","i->","i)>"

		};



		/// <summary>
		/// \G anchors each match at the current position, so any unrecognised character, a space
		/// included, gives an empty match. A cell is sheet, name characters, an underscore, digits
		/// with optional quotes, a comma and digits, for example sheet1_"12",3.
		/// </summary>
		private static Regex tokenRegex = new Regex(@"\G((?<OpPar>\()|(?<EdPar>\))|(?<Add>\+)|(?<Sub>-)|(?<i>sheet(\w|_)+_""?\d+""?,\d+))");

		private static Dictionary<Tuple<char, char>, char> matrix = null;



		public IList<object> Parse(string expr)

		{

			if (matrix == null)

				initMatrix();



			expr = expr.Replace("\r", "");

			expr = expr.Replace("\n", "");



			List<object> results = new List<object>();

			Stack<char> stack = new Stack<char>();

			int i = 0;

			while (i < expr.Length)

			{

				var token = getToken(i, expr);

				if (String.IsNullOrEmpty(token.Item1))

					throw new ArgumentException("决算导入表达式不合法, 出错位置: " + i +

						", 表达式: \"" + expr + "\"");



				if (stack.Count != 0 &&

					!matrix.ContainsKey(new Tuple<char, char>(stack.Peek(), token.Item2)))

					throw new ArgumentException("决算导入表达式不合法, 出错位置: " + i +

						", 表达式: " + expr);



				i += token.Item1.Length;



				// Trace for A+B: A is pushed and emitted. On +, the pair (i,+) is '>', so i is
				// popped and dropped before + is pushed. B is emitted, and the final drain emits
				// Add, giving A B Add.
				while (stack.Count != 0 &&

					matrix[new Tuple<char, char>(stack.Peek(), token.Item2)] == '>')

				{

					var op = stack.Pop();

					switch (op)

					{

						case '+':

							results.Add(Operators.Add);

							break;

						case '-':

							results.Add(Operators.Sub);

							break;

						// A popped ')' always sits on its '(' because the pair ( ) is '=' and
						// stops the reduction, so the second Pop discards that '('.
						case ')':

							stack.Pop();

							break;

					}

				}



				// A ')' that finds the stack empty has no opening parenthesis. i has already moved
				// past the token, so the reported position is i - 1.
				if (token.Item2 == ')' && stack.Count == 0)

					throw new ArgumentException("决算导入表达式不合法, 出错位置: " + (i - 1) +

						", 表达式: " + expr);

				stack.Push(token.Item2);



				if (token.Item2 == 'i')

				{

					results.Add(new JS_Cell(token.Item1));

				}

			}



			// Drains the remaining operators at the end of input. A leftover '(' was never closed.
			while (stack.Count != 0)

			{

				var op = stack.Pop();

				switch (op)

				{

					case '+':

						results.Add(Operators.Add);

						break;

					case '-':

						results.Add(Operators.Sub);

						break;

					case ')':

						stack.Pop();

						break;

					case '(':

						throw new ArgumentException("决算导入表达式不合法, 括号不匹配, 表达式: " + expr);

				}

			}



			return results;

		}



		private Tuple<string, char> getToken(int startAt, string expr)

		{

			Match match = tokenRegex.Match(expr, startAt);

			GroupCollection groups = match.Groups;

			char typeChar;



			if (groups["OpPar"].Success)

				typeChar = '(';

			else if (groups["EdPar"].Success)

				typeChar = ')';

			else if (groups["Add"].Success)

				typeChar = '+';

			else if (groups["Sub"].Success)

				typeChar = '-';

			else if (groups["i"].Success)

				typeChar = 'i';

			else

				typeChar = 'E';



			return new Tuple<string, char>(match.Value, typeChar);

		}



		/// <summary>
		/// The lookup is built once, on the first Parse. The array holds no duplicate pairs, so Add
		/// does not throw here.
		/// </summary>
		private static void initMatrix()

		{

			matrix = new Dictionary<Tuple<char, char>, char>();



			foreach (var x in _matrix)

				matrix.Add(new Tuple<char, char>(x[0], x[1]), x[2]);

		}

    }

}
