/*
 * Picks the font for the current locale: the first config whose Locale equals LocalizeUtil.Suffix,
 * or the GUI skin's font when none matches.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SCBUI
{
    public class FontSettings : ScriptableObject
    {
        [Serializable]
        public class Config
        {
            public string Locale;
            public Font Font;
        }

        [SerializeField] private Config[] configs = null;

        public Font GetFont()
        {
            var enumrable = configs
                .Where((m) => m.Locale.Equals(LocalizeUtil.Suffix));

            return enumrable.Any() ? enumrable.First().Font : GUI.skin.font;
        }
    }
}
