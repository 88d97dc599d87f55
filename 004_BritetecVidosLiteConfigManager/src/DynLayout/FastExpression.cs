/*
 * The evaluator of the layout
 * expressions in showif, hideif and visibleif. An expression combines
 *   $name            a placeholder, asked from the provider as EvaluateConstant("name") (lower case,
 *                    a dotted path such as $DevCap.X as written),
 *   cm::cid::prop    a value of a sibling control, asked as EvaluateConstant("cm::cid::prop"),
 *   name(text)       a function, asked as EvaluateFunction("name", "text"),
 *   numbers, "text", true/false,
 * with ! && || == != < <= > >= + - * / and parentheses. A condition gives "1" or "0"; "0", "",
 * "false" count as false. EvaluateSecure gives "0" for an expression it cannot read.
 */
using System;
using System.Globalization;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IFastExpressionProvider
    {
        string EvaluateConstant(string name);
        string EvaluateFunction(string name, string body);
    }

    /// <summary>
    /// Recursive-descent evaluator whose precedence runs, from lowest to highest, ||, &amp;&amp;,
    /// one comparison, + and -, * and /, unary ! and -, then primaries. Every intermediate value is
    /// a string, and each operator decides whether to treat it as a number or as text. m_text and
    /// m_pos are shared by all parse methods and reset by Evaluate, so calls on one instance must
    /// not overlap.
    /// </summary>
    public class FastExpression
    {
        private readonly IFastExpressionProvider m_provider;
        private string m_text;
        private int m_pos;

        public FastExpression(IFastExpressionProvider provider)
        {
            m_provider = provider;
        }

        /// <summary>
        /// A null expression becomes empty, which then throws at ParsePrimary. Anything left unread
        /// after the top-level ParseOr also throws: "1 == 1 x" reads "1", then stops at "x" and
        /// fails.
        /// </summary>
        public string Evaluate(string expression)
        {
            m_text = expression ?? "";
            m_pos = 0;
            string res = ParseOr();
            SkipBlanks();
            if (m_pos < m_text.Length)
            {
                throw new FormatException("Unexpected '" + m_text.Substring(m_pos) + "' in expression: " + m_text);
            }
            return res;
        }

        /// <summary>
        /// Any exception is caught here, including ones from the provider and hex overflow in
        /// long.Parse. The result is "0", so a condition that cannot be read counts as false.
        /// </summary>
        public string EvaluateSecure(string expression)
        {
            try
            {
                return Evaluate(expression);
            }
            catch (Exception)
            {
                return "0";
            }
        }

        /// <summary>
        /// Only null, "", "0" and "false" (in any case) are false. "0.0" or " 0" counts as true,
        /// because the match is exact.
        /// </summary>
        private static bool IsTrue(string val)
        {
            return !(string.IsNullOrEmpty(val) || val == "0" || val.Equals("false", StringComparison.OrdinalIgnoreCase));
        }

        private static string Bool(bool b)
        {
            return b ? "1" : "0";
        }

        private static bool TryNumber(string val, out double d)
        {
            return double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>
        /// Blanks are skipped before matching, and the operator is consumed only on an exact
        /// ordinal match.
        /// </summary>
        private bool Accept(string op)
        {
            SkipBlanks();
            if (string.CompareOrdinal(m_text, m_pos, op, 0, op.Length) == 0)
            {
                m_pos += op.Length;
                return true;
            }
            return false;
        }

        private void SkipBlanks()
        {
            while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos])) m_pos++;
        }

        /// <summary>
        /// Left-associative, and both sides are always parsed; the result is normalised to "1" or
        /// "0" even when a single operand is returned unchanged.
        /// </summary>
        private string ParseOr()
        {
            string left = ParseAnd();
            while (Accept("||"))
            {
                string right = ParseAnd();
                left = Bool(IsTrue(left) || IsTrue(right));
            }
            return left;
        }

        private string ParseAnd()
        {
            string left = ParseCompare();
            while (Accept("&&"))
            {
                string right = ParseCompare();
                left = Bool(IsTrue(left) && IsTrue(right));
            }
            return left;
        }

        /// <summary>
        /// At most one comparison per level, so "a &lt; b &lt; c" leaves "&lt; c" unread and
        /// Evaluate throws. The two-character operators are tried before "&lt;" and "&gt;" so that
        /// "&lt;=" is not read as "&lt;" followed by "=".
        /// </summary>
        private string ParseCompare()
        {
            string left = ParseSum();
            foreach (string op in new[] { "==", "!=", "<=", ">=", "<", ">" })
            {
                if (!Accept(op))
                {
                    continue;
                }
                string right = ParseSum();
                // Compared numerically when both sides parse as invariant doubles, otherwise as
                // case-insensitive text. "10" > "9" is "1" numerically, "abc" == "ABC" is "1", and
                // "10" vs "x" compares as text.
                int cmp = TryNumber(left, out double l) && TryNumber(right, out double r)
                    ? l.CompareTo(r)
                    : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
                switch (op)
                {
                    case "==": return Bool(cmp == 0);
                    case "!=": return Bool(cmp != 0);
                    case "<=": return Bool(cmp <= 0);
                    case ">=": return Bool(cmp >= 0);
                    case "<": return Bool(cmp < 0);
                    default: return Bool(cmp > 0);
                }
            }
            return left;
        }

        /// <summary>
        /// Left-associative: "10 - 2 - 3" gives Arith("10","2")="8", then Arith("8","3")="5".
        /// </summary>
        private string ParseSum()
        {
            string left = ParseProduct();
            while (true)
            {
                SkipBlanks();
                if (m_pos >= m_text.Length || (m_text[m_pos] != '+' && m_text[m_pos] != '-')) return left;
                char op = m_text[m_pos++];
                left = Arith(left, ParseProduct(), op);
            }
        }

        private string ParseProduct()
        {
            string left = ParseUnary();
            while (true)
            {
                SkipBlanks();
                if (m_pos >= m_text.Length || (m_text[m_pos] != '*' && m_text[m_pos] != '/')) return left;
                char op = m_text[m_pos++];
                left = Arith(left, ParseUnary(), op);
            }
        }

        /// <summary>
        /// + never joins text: "a" + "b" throws. The result is written with the invariant culture,
        /// so 3/2 gives "1.5" whatever the machine's locale.
        /// </summary>
        private static string Arith(string left, string right, char op)
        {
            if (!TryNumber(left, out double l) || !TryNumber(right, out double r))
            {
                throw new FormatException("Not a number: " + left + op + right);
            }
            double res = op == '+' ? l + r : op == '-' ? l - r : op == '*' ? l * r : l / r;
            return res.ToString(CultureInfo.InvariantCulture);
        }

        private string ParseUnary()
        {
            SkipBlanks();
            // A '!' negates the truth of the following unary operand and always yields "1" or "0",
            // so "!!x" normalises x to "1" or "0".
            if (m_pos < m_text.Length && m_text[m_pos] == '!' && !Accept("!="))
            {
                m_pos++;
                return Bool(!IsTrue(ParseUnary()));
            }
            if (Accept("-"))
            {
                // Unary minus is computed as 0 minus the operand: "-3" becomes Arith("0","3",'-')
                // = "-3", and a non-numeric operand throws.
                return Arith("0", ParseUnary(), '-');
            }
            return ParsePrimary();
        }

        private string ParsePrimary()
        {
            SkipBlanks();
            if (m_pos >= m_text.Length)
            {
                throw new FormatException("Unexpected end of expression: " + m_text);
            }
            char c = m_text[m_pos];
            // A parenthesised group restarts at ParseOr, so any expression may nest inside, and
            // the closing ')' is required.
            if (c == '(')
            {
                m_pos++;
                string res = ParseOr();
                if (!Accept(")")) throw new FormatException("Missing ')' in expression: " + m_text);
                return res;
            }
            // Either quote character opens a literal that ends at the next identical character,
            // with no escapes. The text is returned as is and is never looked up.
            if (c == '"' || c == '\'')
            {
                int end = m_text.IndexOf(c, m_pos + 1);
                if (end < 0) throw new FormatException("Missing quote in expression: " + m_text);
                string res = m_text.Substring(m_pos + 1, end - m_pos - 1);
                m_pos = end + 1;
                return res;
            }
            if (c == '$')
            {
                m_pos++;
                return m_provider.EvaluateConstant(PlaceholderKey(ReadName()));
            }
            // The token also takes letters, so "0x1F" is read whole and returned as "31". Other
            // tokens such as "12abc" are returned unchanged as text.
            if (char.IsDigit(c) || c == '.')
            {
                int start = m_pos;
                while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '.')) m_pos++;
                string num = m_text.Substring(start, m_pos - start);
                if (num.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    return long.Parse(num.Substring(2), NumberStyles.HexNumber).ToString(CultureInfo.InvariantCulture);
                }
                return num;
            }
            // A cm: token runs until whitespace or one of ")&|=!<>". It is passed on as written,
            // without case changes, so it may contain '(' and other characters that ReadName
            // rejects.
            if (string.CompareOrdinal(m_text, m_pos, "cm:", 0, 3) == 0)
            {
                int start = m_pos;
                while (m_pos < m_text.Length && !char.IsWhiteSpace(m_text[m_pos]) && ")&|=!<>".IndexOf(m_text[m_pos]) < 0) m_pos++;
                return m_provider.EvaluateConstant(m_text.Substring(start, m_pos - start));
            }
            // An empty name means the current character starts no known token, such as '#', and
            // throws.
            string name = ReadName();
            if (name.Length == 0)
            {
                throw new FormatException("Unexpected '" + c + "' in expression: " + m_text);
            }
            if (name.Equals("true", StringComparison.OrdinalIgnoreCase)) return "1";
            if (name.Equals("false", StringComparison.OrdinalIgnoreCase)) return "0";
            // A name followed by '(', even with blanks in between, is a function. Its argument
            // text is handed over raw and is not evaluated here.
            SkipBlanks();
            if (m_pos < m_text.Length && m_text[m_pos] == '(')
            {
                return m_provider.EvaluateFunction(name, ReadBody());
            }
            return m_provider.EvaluateConstant(name);
        }

        /// <summary>Placeholder names are looked up in lower case; a dotted path (DevCap.X.Y) keeps its case.</summary>
        public static string PlaceholderKey(string name)
        {
            return name.Contains(".") ? name : name.ToLowerInvariant();
        }

        private string ReadName()
        {
            int start = m_pos;
            // Names may contain ':' and '.', so "a:b" or "DevCap.X" is read as one name.
            while (m_pos < m_text.Length && (char.IsLetterOrDigit(m_text[m_pos]) || m_text[m_pos] == '_' || m_text[m_pos] == ':' || m_text[m_pos] == '.'))
            {
                m_pos++;
            }
            return m_text.Substring(start, m_pos - start);
        }

        /// <summary>Text between the function's parentheses, nested parentheses and quotes kept.</summary>
        private string ReadBody()
        {
            // m_pos starts on the opening '('. The outer parentheses are dropped, while nested
            // ones and quote characters are kept: f(a(b)) gives "a(b)", and f(")") gives the
            // quoted ")" because the quote suspends depth counting.
            int depth = 0;
            var sb = new StringBuilder();
            char quote = '\0';
            for (; m_pos < m_text.Length; m_pos++)
            {
                char ch = m_text[m_pos];
                if (quote != '\0')
                {
                    if (ch == quote) quote = '\0';
                }
                else if (ch == '"' || ch == '\'')
                {
                    quote = ch;
                }
                else if (ch == '(')
                {
                    if (depth++ == 0) continue;
                }
                else if (ch == ')')
                {
                    if (--depth == 0)
                    {
                        m_pos++;
                        return sb.ToString();
                    }
                }
                sb.Append(ch);
            }
            // Reached when the text ends before depth returns to zero, including when a quote is
            // never closed.
            throw new FormatException("Missing ')' in expression: " + m_text);
        }
    }
}
