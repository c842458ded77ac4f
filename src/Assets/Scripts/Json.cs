/*
 * Reads JSON by recursive descent over a TextReader. ReadValue peeks at the first significant
 * character and hands off to the object, array, string, literal or number reader; each reader
 * consumes its own opening character. Malformed input raises FormatException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mivador
{
	/// <summary>
	/// JSON 读取: 对象为 Dictionary&lt;string, object&gt;, 数组为 List&lt;object&gt;, 数字一律为 float, 另有 string, bool, null
	/// </summary>
	public static class Json
	{
		public static object Deserialize(TextReader reader)
		{
			var value = ReadValue(reader);
			SkipWhitespace(reader);
			// Anything other than whitespace after the value is rejected; for example, "1 2"
			// throws here.
			if (reader.Peek() >= 0) {
				throw new FormatException("JSON: unexpected data after the value");
			}
			return value;
		}

		static object ReadValue(TextReader reader)
		{
			SkipWhitespace(reader);
			int c = reader.Peek();
			switch (c) {
			case '{':
				return ReadObject(reader);
			case '[':
				return ReadArray(reader);
			case '"':
				return ReadString(reader);
			case 't':
				Expect(reader, "true");
				return true;
			case 'f':
				Expect(reader, "false");
				return false;
			case 'n':
				Expect(reader, "null");
				return null;
			default:
				// A number must start with '-' or a digit, so "+1" or ".5" is rejected as an
				// unexpected character.
				if (c == '-' || (c >= '0' && c <= '9')) {
					return ReadNumber(reader);
				}
				throw new FormatException(c < 0 ? "JSON: unexpected end" : "JSON: unexpected character '" + (char)c + "'");
			}
		}

		static Dictionary<string, object> ReadObject(TextReader reader)
		{
			var dict = new Dictionary<string, object>();
			// Consumes the '{' that ReadValue only peeked at.
			reader.Read(); // {
			SkipWhitespace(reader);
			if (reader.Peek() == '}') {
				reader.Read();
				return dict;
			}
			while (true) {
				SkipWhitespace(reader);
				if (reader.Peek() != '"') {
					throw new FormatException("JSON: expected a key");
				}
				var key = ReadString(reader);
				SkipWhitespace(reader);
				if (reader.Read() != ':') {
					throw new FormatException("JSON: expected ':'");
				}
				// With a duplicate key, the last value wins.
				dict[key] = ReadValue(reader);
				SkipWhitespace(reader);
				// A trailing comma such as {"a":1,} fails on the next pass, because '}' is not the
				// '"' a key needs.
				int c = reader.Read();
				if (c == '}') {
					return dict;
				}
				if (c != ',') {
					throw new FormatException("JSON: expected ',' or '}'");
				}
			}
		}

		static List<object> ReadArray(TextReader reader)
		{
			var list = new List<object>();
			reader.Read(); // [
			SkipWhitespace(reader);
			// A trailing comma in [1,] makes ReadValue meet ']' and throw.
			if (reader.Peek() == ']') {
				reader.Read();
				return list;
			}
			while (true) {
				list.Add(ReadValue(reader));
				SkipWhitespace(reader);
				int c = reader.Read();
				if (c == ']') {
					return list;
				}
				if (c != ',') {
					throw new FormatException("JSON: expected ',' or ']'");
				}
			}
		}

		static string ReadString(TextReader reader)
		{
			var sb = new StringBuilder();
			reader.Read(); // "
			while (true) {
				int c = reader.Read();
				if (c < 0) {
					throw new FormatException("JSON: unterminated string");
				}
				if (c == '"') {
					return sb.ToString();
				}
				// Unescaped characters, control characters included, are copied as they are.
				if (c != '\\') {
					sb.Append((char)c);
					continue;
				}
				c = reader.Read();
				switch (c) {
				case '"': case '\\': case '/': sb.Append((char)c); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u':
					var hex = new char[4];
					if (reader.ReadBlock(hex, 0, 4) != 4) {
						throw new FormatException("JSON: bad \\u escape");
					}
					sb.Append((char)int.Parse(new string(hex), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
					break;
				default:
					throw new FormatException("JSON: bad escape");
				}
			}
		}

		static float ReadNumber(TextReader reader)
		{
			var sb = new StringBuilder();
			while (true) {
				int c = reader.Peek();
				// Number-like characters are collected greedily and checked only by float.Parse,
				// so "1-2" throws there. As a float, 16777217 reads back as 16777216.
				if ((c >= '0' && c <= '9') || c == '-' || c == '+' || c == '.' || c == 'e' || c == 'E') {
					sb.Append((char)reader.Read());
				}
				else {
					break;
				}
			}
			return float.Parse(sb.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static void Expect(TextReader reader, string word)
		{
			foreach (var ch in word) {
				// At end of input Read returns -1, which never matches, so a truncated literal
				// throws.
				if (reader.Read() != ch) {
					throw new FormatException("JSON: expected " + word);
				}
			}
		}

		static void SkipWhitespace(TextReader reader)
		{
			// char.IsWhiteSpace accepts more than the JSON whitespace set, for example
			// non-breaking spaces.
			while (reader.Peek() >= 0 && char.IsWhiteSpace((char)reader.Peek())) {
				reader.Read();
			}
		}
	}
}
