/*
 * Holds the player's three currencies. Coins live on this component and start at 10, while relics
 * and deluxe money read and write the current save data. Afford and Pay check and deduct prices,
 * applying Discount only to coins, and Pay plays a buy or fail sound. Gain adds currency, scaling
 * coins by Raise and broadcasting an Extra_Coins message.
 */
using System;
using Mivador;
using UnityEngine;

public class PlayerWallet : MonoBehaviour
{
  public event Action OnSpendCoin;
  public enum Currency
  {
    Coin,/*金币*/
    Relic,/*遗物*/
    Deluxe,/*华币*/
  }

  public int Coins { get; set; }
  public int Relics {
    get { return PrefsUtil.CurSaveData.Rupee; }
    set { PrefsUtil.CurSaveData.Rupee = value; }
  }

  public int Deluxe
  {
    get { return PrefsUtil.CurSaveData.DeluxeMoney; }
    set { PrefsUtil.CurSaveData.DeluxeMoney = value; }
  }

  public float Discount { get; set; }
  public float Raise { get; set; }

  [SerializeField]
  AK.Wwise.Event failSound;
  [SerializeField]
  AK.Wwise.Event buySound = new AK.Wwise.Event();

  void Start()
  {
    Coins = 10;
  }

  public bool Afford(int price, Currency currency = Currency.Coin)
  {
    // Negative prices are never affordable.
    if (price < 0)
    {
      return false;
    }

    switch (currency)
    {
      case Currency.Relic:
        return Relics >= price;
      case Currency.Deluxe:
        return Deluxe >= price;
      default:
        // Coin price after the discount, rounded. For example, price 15 with Discount 0.2 needs 12
        // coins.
        return Coins >= Mathf.RoundToInt(price * (1 - Discount));
    }
  }

  public bool Pay(int price, Currency currency = Currency.Coin)
  {
    bool result = false;
    if (price >= 0)
    {
      int reducedPrice = Mathf.RoundToInt(price * (1 - Discount));
      switch (currency)
      {
        case Currency.Coin:
          if (Afford(price, currency))
          {
            if (Discount > 0)
            {
              // OnSpendCoin fires only for purchases made at a discount.
              OnSpendCoin?.Invoke();
            }
            result = true;
            // Clamped at zero, although Afford has already checked that there are enough coins.
            Coins = Mathf.Max(Coins - reducedPrice, 0);
          }
          break;
        case Currency.Relic:
          if (Afford(price, currency))
          {
            result = true;
            Relics = Mathf.Max(Relics - price, 0);
          }
          break;
        case Currency.Deluxe:
          if (Afford(price, currency))
          {
            result = true;
            Deluxe = Mathf.Max(Deluxe - price, 0);
          }
          break;
      }
    }

    if (result)
    {
      buySound.Post(gameObject);
    }
    else
    {
      failSound.Post(gameObject);
    }

    return result;
  }

  public void Gain(int value, Currency currency = Currency.Coin)
  {
    switch (currency)
    {
      case Currency.Coin:
        // For example, gaining 10 with Raise 0.3 adds 13 coins.
        Coins += Mathf.RoundToInt(value * (1 + Raise));
        Share<MessageCenter>.shared.SendMessage("Extra_Coins", this);
        break;
      case Currency.Relic:
        Relics += value;
        break;
      case Currency.Deluxe:
        Deluxe += value;
        break;
    }
    AkSoundEngine.PostEvent("Play_UI_GM", gameObject);
  }
}
