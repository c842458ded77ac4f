/*
 * Evaluates a formula while it parses, with one method per precedence level: ParseExpression (+ -)
 * calls ParseTerm (* / % and implicit products), which calls ParseUnary (signs), ParsePower (^)
 * and then ParsePrimary. The methods share _text and _pos as a cursor, so an instance handles one
 * string at a time. Values are doubles until the final float cast, and variables are read from
 * LocalVariables when they are met.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mivador
{
    /// <summary>
    /// 四则运算公式解析: 数字, 变量(LocalVariables), + - * / % ^, 括号, 常用函数(abs, sqrt, floor, ceil, round, min, max, pow, sin, cos, tan, log), 常量pi, e
    /// 数字紧跟变量或括号时视为相乘(如 2n, 3(n+1))
    /// </summary>
    public class MathParser
    {
        /// <summary>
        /// A lookup tries the exact name first, then a case-insensitive match, and then the
        /// constants pi and e, so a variable can hide a constant.
        /// </summary>
        public readonly Dictionary<string, float> LocalVariables = new Dictionary<string, float>();

        private string _text;
        private int _pos;

        public float Parse(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            // Resetting the cursor lets one instance parse many strings in turn.
            _text = expression;
            _pos = 0;
            double value = ParseExpression();
            SkipSpaces();
            // Unparsed text is an error; for example, "1 2" stops after 1 and fails on '2'.
            if (_pos < _text.Length)
            {
                throw Error("unexpected '" + _text[_pos] + "'");
            }
            return (float)value;
        }

        private double ParseExpression()
        {
            // The loop gives left associativity: "8-3-2" is (8-3)-2 = 3.
            double value = ParseTerm();
            while (true)
            {
                if (Accept('+'))
                {
                    value += ParseTerm();
                }
                else if (Accept('-'))
                {
                    value -= ParseTerm();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseTerm()
        {
            double value = ParseUnary();
            while (true)
            {
                if (Accept('*'))
                {
                    value *= ParseUnary();
                }
                else if (Accept('/'))
                {
                    // Division by zero yields infinity or NaN as double arithmetic does, not an
                    // exception.
                    value /= ParseUnary();
                }
                else if (Accept('%'))
                {
                    // % is the C# remainder, which keeps the dividend's sign: -7 % 3 = -1.
                    value %= ParseUnary();
                }
                else if (StartsImplicitProduct())
                {
                    // An implicit factor binds at the power level. For example, with n = 3, "2n^2"
                    // is 2*(3^2) = 18, and "2(3)" or "(1)(2)" also multiply.
                    value *= ParsePower();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseUnary()
        {
            if (Accept('-'))
            {
                // Signs nest, so "--2" is 2.
                return -ParseUnary();
            }
            if (Accept('+'))
            {
                return ParseUnary();
            }
            // The sign sits outside the power, so "-2^2" is -4. The exponent is parsed through
            // ParseUnary, so "2^-1" is 0.5.
            return ParsePower();
        }

        private double ParsePower()
        {
            double value = ParsePrimary();
            if (Accept('^'))
            {
                // 右结合: 2^3^2 = 2^9
                value = Math.Pow(value, ParseUnary());
            }
            return value;
        }

        private double ParsePrimary()
        {
            SkipSpaces();
            if (_pos >= _text.Length)
            {
                throw Error("unexpected end");
            }
            char c = _text[_pos];
            // Accept skips spaces before it checks; c was read after the same skip, so both see
            // the same character.
            if (Accept('('))
            {
                double value = ParseExpression();
                Expect(')');
                return value;
            }
            // A leading dot is allowed, as in ".5".
            if (char.IsDigit(c) || c == '.')
            {
                return ParseNumber();
            }
            if (char.IsLetter(c) || c == '_')
            {
                // A name followed by '(' is always a call, so "n(2)" is looked up as a function
                // named n, not as a product.
                string name = ParseName();
                if (Accept('('))
                {
                    var args = new List<double>();
                    // An empty argument list is allowed here; Arg then rejects the count.
                    if (!Accept(')'))
                    {
                        do
                        {
                            args.Add(ParseExpression());
                        }
                        while (Accept(','));
                        Expect(')');
                    }
                    return CallFunction(name, args);
                }
                return GetVariable(name);
            }
            throw Error("unexpected '" + c + "'");
        }

        private double ParseNumber()
        {
            int start = _pos;
            // Several dots are collected together and TryParse rejects them, as in "1.2.3".
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
            {
                _pos++;
            }
            // The exponent is taken only when a digit follows, optionally after a sign. So "2e3"
            // is 2000, but "2e" stops at 'e', which then multiplies as the constant, giving about
            // 5.44.
            if (_pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E') && _pos + 1 < _text.Length
                && (char.IsDigit(_text[_pos + 1]) || ((_text[_pos + 1] == '-' || _text[_pos + 1] == '+') && _pos + 2 < _text.Length && char.IsDigit(_text[_pos + 2]))))
            {
                // Skips the 'e' and either the sign or the first digit; the loop takes the
                // remaining digits.
                _pos += 2;
                while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                {
                    _pos++;
                }
            }
            string str = _text.Substring(start, _pos - start);
            double value;
            // The invariant culture keeps '.' as the decimal point whatever the system locale.
            if (!double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw Error("bad number '" + str + "'");
            }
            return value;
        }

        private string ParseName()
        {
            int start = _pos;
            // Digits are allowed after the first character, so "n2" is one name.
            while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_'))
            {
                _pos++;
            }
            return _text.Substring(start, _pos - start);
        }

        private double GetVariable(string name)
        {
            float value;
            if (LocalVariables.TryGetValue(name, out value))
            {
                return value;
            }
            // If several keys differ only by case, the first one the enumeration reaches wins.
            foreach (var pair in LocalVariables)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
            switch (name.ToLowerInvariant())
            {
                case "pi":
                    return Math.PI;
                case "e":
                    return Math.E;
            }
            throw Error("unknown variable '" + name + "'");
        }

        private double CallFunction(string name, List<double> args)
        {
            switch (name.ToLowerInvariant())
            {
                case "abs":
                    return Math.Abs(Arg(name, args, 0, 1));
                case "sqrt":
                    return Math.Sqrt(Arg(name, args, 0, 1));
                case "floor":
                    return Math.Floor(Arg(name, args, 0, 1));
                case "ceil":
                    return Math.Ceiling(Arg(name, args, 0, 1));
                case "round":
                    // AwayFromZero makes round(2.5) = 3 and round(-2.5) = -3.
                    return Math.Round(Arg(name, args, 0, 1), MidpointRounding.AwayFromZero);
                case "sin":
                    return Math.Sin(Arg(name, args, 0, 1));
                case "cos":
                    return Math.Cos(Arg(name, args, 0, 1));
                case "tan":
                    return Math.Tan(Arg(name, args, 0, 1));
                case "log":
                    // log is the natural logarithm.
                    return Math.Log(Arg(name, args, 0, 1));
                case "pow":
                    return Math.Pow(Arg(name, args, 0, 2), Arg(name, args, 1, 2));
                case "min":
                    return Math.Min(Arg(name, args, 0, 2), Arg(name, args, 1, 2));
                case "max":
                    return Math.Max(Arg(name, args, 0, 2), Arg(name, args, 1, 2));
            }
            throw Error("unknown function '" + name + "'");
        }

        private double Arg(string name, List<double> args, int index, int count)
        {
            // The count is checked exactly, so abs(1,2) and min(1) both throw.
            if (args.Count != count)
            {
                throw Error(name + " needs " + count + " argument(s)");
            }
            return args[index];
        }

        /// <summary>
        /// 数字或右括号后紧跟变量/函数/左括号: 隐式乘法
        /// </summary>
        private bool StartsImplicitProduct()
        {
            SkipSpaces();
            // At position 0 nothing precedes, so there can be no implicit product.
            if (_pos >= _text.Length || _pos == 0)
            {
                return false;
            }
            char c = _text[_pos];
            if (!(char.IsLetter(c) || c == '_' || c == '('))
            {
                return false;
            }
            // Whitespace is skipped backwards, so "2 n" still multiplies.
            int prev = _pos - 1;
            while (prev >= 0 && char.IsWhiteSpace(_text[prev]))
            {
                prev--;
            }
            // Only a digit, '.' or ')' may come before; "n m" is not a product and fails as
            // leftover text.
            return prev >= 0 && (char.IsDigit(_text[prev]) || _text[prev] == '.' || _text[prev] == ')');
        }

        private bool Accept(char c)
        {
            SkipSpaces();
            if (_pos < _text.Length && _text[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
            {
                throw Error("'" + c + "' expected");
            }
        }

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }

        private FormatException Error(string message)
        {
            // The position shown is where the cursor stood when the error was built.
            return new FormatException(string.Format("MathParser: {0} at {1} in \"{2}\"", message, _pos, _text));
        }
    }
}
