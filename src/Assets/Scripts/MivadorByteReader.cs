using System;
using UnityEngine;

namespace Mivador {
	public class MivadorByteReader : ByteReader
	{
		public MivadorByteReader(TextAsset asset) : base(asset) {

		}

		static BetterList<string> mTemp = new BetterList<string>();

		public new BetterList<string> ReadCSV ()
		{
			mTemp.Clear();
			string text = "";
			bool flag = false;
			int num = 0;
			while (this.canRead)
			{
				if (flag)
				{
					string text2 = base.ReadLine(false);
					if (text2 == null)
					{
						return null;
					}

					text2 = text2.Replace("\\n", "\n");
					text = text + "\n" + text2;
				}
				else
				{
					text = base.ReadLine(true);
					if (text == null)
					{
						return null;
					}

					text = text.Replace("\\n", "\n");
					num = 0;
				}
				for (int i = num; i < text.Length; i++)
				{
					char c = text[i];
					if (c != ',')
					{
						if (c == '"')
						{
							if (flag)
							{
								if (i + 1 >= text.Length)
								{
									mTemp.Add(text.Substring(num, i - num).Replace("\"\"", "\""));
									return mTemp;
								}
								if (text[i + 1] != '"')
								{
									mTemp.Add(text.Substring(num, i - num).Replace("\"\"", "\""));
									flag = false;
									if (text[i + 1] == ',')
									{
										i++;
										num = i + 1;
									}
								}
								else
								{
									i++;
								}
							}
							else
							{
								num = i + 1;
								flag = true;
							}
						}
					}
					else if (!flag)
					{
						if (i == num)
						{
							mTemp.Add(null);
						}
						else
						{
							mTemp.Add(text.Substring(num, i - num));
						}
						num = i + 1;
					}
				}
				if (num >= text.Length)
				{
					if (text[text.Length - 1] == ',')
					{
						mTemp.Add(null);
					}
					return mTemp;
				}
				if (flag)
				{
					continue;
				}
				mTemp.Add(text.Substring(num, text.Length - num));
				return mTemp;
			}
			return null;
		}
	}
}
