// Stand-in for Fungus's localization: the active language and the string table the game reads.
// The table is a CSV asset in Fungus; none ships here, so it holds what a host adds.
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class Localization : MonoBehaviour
    {
        static readonly Dictionary<string, string> s_Strings = new Dictionary<string, string>();
        static Localization() { Engine.ResetHooks += () => s_Strings.Clear(); }

        string m_ActiveLanguage = "";

        /// Host: adds a localized string to the table.
        public static void AddLocalizedString(string stringId, string text) { s_Strings[stringId] = text; }
        public static string GetLocalizedString(string stringId) { return s_Strings.TryGetValue(stringId, out var s) ? s : null; }

        public void SetActiveLanguage(string languageCode, bool forceUpdateSceneText = false) { m_ActiveLanguage = languageCode; }
    }

    public class SetLanguage : Command
    {
        public static string mostRecentLanguage = "";
    }
}
