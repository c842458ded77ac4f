/*
 * Weapon tooltip panel that refreshes its texts from PresentingWeapon when the language changes
 * and tints its background while its toggle is selected. Awake registers the language handler with
 * the shared MessageCenter and OnDestroy removes it, so these two must stay paired.
 */
using Mivador;
using SeldaVan;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
    public class UIPanelPropertiesToolTips : ToggleTooltip
    {
        public WeaponBase PresentingWeapon;
        public Image WeaponIcon;
        public Image WeaponIconOuterBK;
        public Image WeaponIconInnerBK;
        public Text WeaponTitle;
        public Text WeaponType;
        public Text WeaponDamage;
        public Image WeaponDamageBK;
        public Text WeaponDescription;
        public Image WeaponOuterBK;
        public Text WeaponStory;

        public Image backgroundPanel;
        public Image iconBK;
        public Text Price;
        public GameObject originPrice;
        public Text discountPrice;
        public Text discount;
        public GameObject PricePanel;
        public GameObject DiscountPanel;
        [SerializeField]
        public GameObject pickupTip;

        private Color backGroundDefaultColor;
        private Color iconBKDefaultColor;

        private void Awake() {
            Share<MessageCenter>.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChanged);
            if (backgroundPanel != null) 
            {
                // Stored so OnToggleChangeColor can restore the panel's original color on
                // deselect.
                backGroundDefaultColor = backgroundPanel.color;
            }
            if(pickupTip && pickupTip.activeSelf)
            {
                // Only a pickup tip that starts active is localized here.
                LocalizeUtil.LocalizeText(pickupTip, false);
            }
        }

        /// <summary>
        /// Weapon Selected Change Color
        /// </summary>
        public void OnToggleChangeColor(bool isOn)
        {
            // A selected panel shows translucent white (alpha 0.2).
            backgroundPanel.color = isOn ? new Color(1f, 1f, 1f, 0.2f) : backGroundDefaultColor;
        }

        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        public void OnLanguageChanged(object w = null, object l = null)
        {
            // With no weapon shown there is nothing to refresh.
            if (PresentingWeapon == null) { return; }
            // The weapon regenerates its texts only when they were built for a different language
            // suffix.
            if (PresentingWeapon.CurrentSuffix != LocalizeUtil.Suffix)
            {
                PresentingWeapon.UpdateSelfInfo();
            }

            // With isFull false, the shorter no-size description and story are used, and the title
            // overflows horizontally instead of wrapping.
            var isFull = false;
            WeaponTitle.text = PresentingWeapon.WeaponTitle;
            WeaponDescription.text = isFull ? PresentingWeapon.Description : PresentingWeapon.DescNoSize;
            // WeaponType and WeaponStory are optional fields; the other texts are written without
            // a null check.
            if (WeaponType != null)
            {
                WeaponType.text = PresentingWeapon.DisplayCategoryName;
            }
            WeaponDamage.text = PresentingWeapon.DamageText;
            if (WeaponStory != null)
            {
                WeaponStory.text = isFull ? PresentingWeapon.WeaponStory : PresentingWeapon.WeaponStoryNoSize;
            }

            WeaponTitle.horizontalOverflow = isFull ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        }

        public void DisablePickupTip()
        {
            if(pickupTip)
            {
                pickupTip.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            Share<MessageCenter>.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", OnLanguageChanged);
        }
    }
}
