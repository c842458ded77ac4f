/*
 * Reads CSV records from a text asset. A quoted field may run over several lines, and the
 * two-character sequence backslash-n becomes a newline. Each ReadCSV call returns one record as a
 * list, or null when the data ends before a record completes.
 */
using System;
using UnityEngine;

namespace Mivador {
	public class MivadorByteReader : ByteReader
	{
		public MivadorByteReader(TextAsset asset) : base(asset) {

		}

		/// <summary>
		/// Shared static buffer: each call clears and refills it, so a returned list is valid only
		/// until the next ReadCSV call on any reader.
		/// </summary>
		static BetterList<string> mTemp = new BetterList<string>();

		public new BetterList<string> ReadCSV ()
		{
			mTemp.Clear();
			string text = "";
			bool insideQuotes = false;
			int fieldStart = 0;
			while (this.canRead)
			{
				if (insideQuotes)
				{
					string nextLine = base.ReadLine(false);
					if (nextLine == null)
					{
						return null;
					}

					nextLine = nextLine.Replace("\\n", "\n");
					text = text + "\n" + nextLine;
				}
				else
				{
					text = base.ReadLine(true);
					if (text == null)
					{
						return null;
					}

					text = text.Replace("\\n", "\n");
					fieldStart = 0;
				}
				// For the line a,,"b,c" this loop adds a, then null for the empty field, then b,c
				// from inside the quotes, returning at the closing quote.
				for (int i = fieldStart; i < text.Length; i++)
				{
					char c = text[i];
					if (c != ',')
					{
						if (c == '"')
						{
							if (insideQuotes)
							{
								if (i + 1 >= text.Length)
								{
									mTemp.Add(text.Substring(fieldStart, i - fieldStart).Replace("\"\"", "\""));
									return mTemp;
								}
								// Inside quotes, a doubled quote is an escaped quote. The second
								// one is skipped here, and Replace turns the pair into a single
								// quote when the field is cut.
								if (text[i + 1] != '"')
								{
									mTemp.Add(text.Substring(fieldStart, i - fieldStart).Replace("\"\"", "\""));
									insideQuotes = false;
									if (text[i + 1] == ',')
									{
										i++;
										fieldStart = i + 1;
									}
								}
								else
								{
									i++;
								}
							}
							else
							{
								fieldStart = i + 1;
								insideQuotes = true;
							}
						}
					}
					else if (!insideQuotes)
					{
						if (i == fieldStart)
						{
							mTemp.Add(null);
						}
						else
						{
							mTemp.Add(text.Substring(fieldStart, i - fieldStart));
						}
						fieldStart = i + 1;
					}
				}
				// A trailing comma leaves fieldStart past the end, so a final null field is added.
				if (fieldStart >= text.Length)
				{
					if (text[text.Length - 1] == ',')
					{
						mTemp.Add(null);
					}
					return mTemp;
				}
				// A quote still open at line end pulls in the next line, and the scan restarts
				// from the field start.
				if (insideQuotes)
				{
					continue;
				}
				mTemp.Add(text.Substring(fieldStart, text.Length - fieldStart));
				return mTemp;
			}
			return null;
		}
	}
}
