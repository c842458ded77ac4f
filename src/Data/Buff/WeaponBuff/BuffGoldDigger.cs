/*
 * Gives a coin drop from a table of coin amounts and per-entry chances. Awake turns the chances
 * into running thresholds. CreateCoins then rolls once and drops the first amount whose threshold
 * covers the roll, at the target's position. BuffGoldDigger_Handler calls CreateCoins on hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeldaVan
{
  public class BuffGoldDigger : BuffDataMonobehaviour
  {
    [SerializeField]
    private BuffGoldDigger.Config[] configuration;
    [SerializeField]
    private NorviLor.SupplyPickUp prefab;
    private List<BuffGoldDigger.Config> configs;

    /// <summary>
    /// Each threshold is a running sum: entries (0.2, 5 coins) and (0.3, 10 coins) become 5 coins
    /// up to 0.2 and 10 coins up to 0.5.
    /// </summary>
    protected override void Awake()
    {
      base.Awake();
      this.configs = new List<BuffGoldDigger.Config>(this.configuration.Length);
      float cumulative = 0.0f;
      foreach (BuffGoldDigger.Config configuration in this.configuration)
      {
        this.configs.Add(new BuffGoldDigger.Config()
        {
          Coin = configuration.Coin,
          Probablity = cumulative + configuration.Probablity
        });
        cumulative += configuration.Probablity;
      }
    }

    /// <summary>
    /// Entries are checked in inspector order, so they must stay sorted as built in Awake.
    /// </summary>
    private int GetCoinCount()
    {
      float roll = UnityEngine.Random.value;
      foreach (BuffGoldDigger.Config config in this.configs)
      {
        if ((double) roll <= (double) config.Probablity)
          return config.Coin;
      }
      // Rolls above the last running sum give no coins; in the example above, a roll of 0.7 gives
      // none.
      return 0;
    }

    public void CreateCoins(UnitController target)
    {
      int coinCount = this.GetCoinCount();
      // A zero result means the roll missed every threshold, so no drop is spawned.
      if (coinCount == 0)
        return;
      UnitController.DropCoins(PlayerWallet.Currency.Coin, coinCount, ((Component) target).transform.position);
    }

    [Serializable]
    private class Config
    {
      public float Probablity;
      public int Coin;
    }
  }
}
