// Stand-in for UnityEngine.ColorUtility: colours to and from HTML hex strings.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return ToHtmlStringRGB(color) + c.a.ToString("X2");
        }

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            // Fails on any string without a leading '#', whereas Unity also parses literal colour
            // names such as red or blue.
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            var hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var wide = "";
                foreach (var ch in hex) wide += new string(ch, 2);
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
