/*
 * Applies the font and size configured for the current locale to the attached Text. It does so at
 * Start and again on each language-change message. A config's font or size wins when it is set;
 * otherwise the shared FontSettings font and the Text's original size are used.
 */
using System.Linq;
using Mivador;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Text))]
    public class LocalizedFont : MonoBehaviour
    {
        [System.Serializable]
        private class Config
        {
            public string Locale;
            public Font CustomFont;
            public int FontSize;
        }

        [SerializeField] private Config[] configs = null;
        private Text text;
        private int defaultSize;

        /// <summary>
        /// The original size is recorded before any config changes it. Registration happens only
        /// when a Text exists, which matches the unregister check in OnDestroy.
        /// </summary>
        private void Awake()
        {
            text = GetComponent<Text>();
            if (text)
            {
                defaultSize = text.fontSize;
                Share<MessageCenter>.shared.Register(this);
            }
        }

        private void Start()
        {
            OnLanguageChanged();
        }

        private void OnDestroy()
        {
            if (text)
            {
                Share<MessageCenter>.shared.UnRegister(this);
            }
        }

        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        void OnLanguageChanged(System.Object w = null, System.Object l = null)
        {
            if (text)
            {
                UpdateFont();
            }
        }

        private void UpdateFont()
        {
            // A FontSize of 0 or less means no override. For example, with an original size of 24,
            // a config size of 0 keeps 24 and a config size of 20 gives 20.
            int? size = null;
            Font font = null;
            if (this.configs != null)
            {
                var enumrable = configs
                    .Where((m) => m.Locale.Equals(LocalizeUtil.Suffix));
                if (enumrable.Any())
                {
                    var cnf = enumrable.First();
                    font = cnf.CustomFont;
                    if (cnf.FontSize > 0)
                    {
                        size = cnf.FontSize;
                    }
                }
            }

            // Used when no config matches or the matching config has no font.
            if (!font)
            {
                font = Settings.GetFont();
            }

            text.font = font;
            text.fontSize = size ?? defaultSize;
        }

        /// <summary>
        /// Loaded from Resources "UI/FontSettings" on first use and cached in a static field shared
        /// by every instance.
        /// </summary>
        private static FontSettings Settings
        {
            get
            {
                if (!settings)
                {
                    settings = Resources.Load<FontSettings>("UI/FontSettings");
                }

                return settings;
            }
        }

        private static FontSettings settings;
    }
}
