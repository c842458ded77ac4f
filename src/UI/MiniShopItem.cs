using NorviLor;
using UnityEngine;
using UnityEngine.UI;

// One row of a shop list: the item's icon, its price (red when the player can't afford it) and the stock left.
public class MiniShopItem : MonoBehaviour {
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text priceLabel;
    [SerializeField]
    private Text countLabel;
    [SerializeField]
    private GameObject soldout;

    private ItemBase item;
    private PlayerWallet wallet;
    private int price;

    // price: the item's own price unless the shop sets another one
    public void Setup(ItemBase item, PlayerWallet wallet, int? price = null) {
        this.item = item;
        this.wallet = wallet;
        this.price = price ?? item.price;
        icon.sprite = item.Icon;
        UpdatePriceAndCount();
    }

    public void SetIconAsNativeSize() {
        icon.SetNativeSize();
    }

    public void UpdatePriceAndCount() {
        var color = wallet.Afford(price, PlayerWallet.Currency.Coin) ? "white" : "red";
        priceLabel.text = string.Format("<color={0}>{1}</color>", color, price);

        var left = item.Quatity;
        if (countLabel) {
            countLabel.text = left.HasValue ? string.Format("{0}", left.Value) : string.Empty;
        }
        if (soldout) {
            soldout.SetActive(left == 0);
        }
    }

    // a copy of the icon on the canvas (outside the scroll view), e.g. to fly to the inventory
    public Image CloneIcon() {
        var canvas = icon.canvas;
        var clone = Instantiate(icon, canvas ? canvas.transform : transform.root, true);
        clone.transform.position = icon.transform.position;
        return clone;
    }
}
