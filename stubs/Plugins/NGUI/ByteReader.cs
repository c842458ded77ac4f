// Stand-in for NGUI's ByteReader and BetterList<T>: reads a text asset line by line.
using System.Collections.Generic;
using UnityEngine;

public class ByteReader
{
    readonly string[] m_Lines;
    int m_Next;

    public ByteReader(TextAsset asset) { m_Lines = (asset != null ? asset.text : "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'); }

    public bool canRead { get { return m_Next < m_Lines.Length; } }

    public string ReadLine(bool skipEmptyLines)
    {
        while (canRead)
        {
            string line = m_Lines[m_Next++];
            if (!skipEmptyLines || line.Trim().Length > 0) return line;
        }
        return null;
    }
}

/// <summary>
/// Only Add and Clear here; NGUI's BetterList also exposes buffer and size.
/// </summary>
public class BetterList<T>
{
    readonly List<T> m_Items = new List<T>();
    public void Add(T item) { m_Items.Add(item); }
    public void Clear() { m_Items.Clear(); }
}
