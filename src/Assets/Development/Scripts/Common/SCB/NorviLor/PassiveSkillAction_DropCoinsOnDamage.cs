/*
 * Drops a random number of coins near the owner shortly after each "UnitABeatUnitB" message whose
 * second argument is the owner.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DropCoinsOnDamage : PassiveSkillActionBase
    {
        [SerializeField]
        private Vector2Int range;

        private UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnPlayerDamaged);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnPlayerDamaged);
        }

        private void OnPlayerDamaged(object w, object l)
        {
            if (!l.Equals(owner))
            {
                return;
            }

            // Invoke finds DropCoins by its name after 0.3 s, so renaming that method stops the
            // drop. Several messages in quick succession queue several drops.
            Invoke("DropCoins", 0.3f);
        }

        private void DropCoins()
        {
            _skill.Show(Vector3.zero);

            // The int overload excludes the upper bound, so adding 1 makes range.y inclusive: (2,
            // 5) yields 2 to 5 coins.
            int coins = Random.Range(range.x, range.y + 1);
            var offset = owner.transform.position + Vector3.up * 0.5f;
            UnitController.DropCoins(PlayerWallet.Currency.Coin, coins, offset);
        }
    }
}
