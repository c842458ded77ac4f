/*
 * Keeps the Rewired ControlMapper's language data in step with the game's language. On each
 * language-change message, it assigns the first config whose Language equals LocalizeUtil.Suffix,
 * and leaves the mapper unchanged when none matches. GetLocalized translates an English string
 * through the "control_map" table.
 */
using System;
using Mivador;
using Rewired.UI.ControlMapper;
using UnityEngine;

namespace SCBUI
{
    [RequireComponent(typeof(ControlMapper))]
    public class ControlMapperLocalization : MonoBehaviour
    {
        [System.Serializable]
        private class Config
        {
            public string Language;
            public LanguageData Data;
        }

        [SerializeField] private Config[] configs = null;

        private ControlMapper ctrlMapper;

        private void Awake()
        {
            Share<MessageCenter>.shared.Register(this);
            ctrlMapper = GetComponent<ControlMapper>();
        }

        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        private void OnLocaleChanged(System.Object w, System.Object l)
        {
            var suffix = LocalizeUtil.Suffix;
            foreach (var item in configs)
            {
                if (item.Language.Equals(suffix))
                {
                    ctrlMapper.language = item.Data;
                    break;
                }
            }
        }

        public static string GetLocalized(string str)
        {
            var suffix = LocalizeUtil.Suffix;
            var ret = LocalizeUtil.GetLocalized("control_map", suffix, "en", str);

            return ret;
        }
    }
}
