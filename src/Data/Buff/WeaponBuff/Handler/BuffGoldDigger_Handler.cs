/*
 * On every damage calculation, tries a coin drop from the data's table unless the owner has no
 * PlayerWallet or the target is marked "penniless". The returned damage is always 0.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffGoldDigger_Handler : WeaponBuffProperties<BuffGoldDigger>
  {
    private PlayerWallet wallet;

    protected override void OnAwake()
    {
      this.MaxBuffCount = 1;
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // Caches the wallet after the first successful lookup; an owner without a wallet is looked
      // up again on each hit.
      if ((Object) this.wallet == (Object) null)
        this.wallet = ((Component) owner).GetComponent<PlayerWallet>();
      if ((bool) (Object) this.wallet && !target.SpecialProperties.Contains("penniless"))
        this._data.CreateCoins(target);
      return 0.0f;
    }
  }
}
