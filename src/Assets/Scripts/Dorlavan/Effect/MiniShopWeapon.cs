/*
 * Fills one shop row from a weapon and the player's wallet. Setup shows the icon and the price and
 * hides the sold-out marker, while Soldout blanks the price and shows that marker; the marker is
 * optional and skipped when unassigned.
 */
using NorviLor;
using UnityEngine;
using UnityEngine.UI;

namespace DorlavanL
{
    // One row of the weapon shop: the weapon's icon and price (red when the player can't afford it).
    public class MiniShopWeapon : MonoBehaviour
    {
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text priceLabel;
        [SerializeField]
        private GameObject soldout;

        public void Setup (WeaponBase weapon, PlayerWallet wallet)
        {
            icon.sprite = weapon.Icon;
            // The color is decided once, here, so it won't follow later wallet changes until Setup
            // runs again.
            var color = wallet.Afford (weapon.Price, PlayerWallet.Currency.Coin) ? "white" : "red";
            priceLabel.text = string.Format ("<color={0}>{1}</color>", color, weapon.Price);
            if (soldout)
            {
                soldout.SetActive (false);
            }
        }

        public void Soldout ()
        {
            priceLabel.text = string.Empty;
            if (soldout)
            {
                soldout.SetActive (true);
            }
        }
    }
}
