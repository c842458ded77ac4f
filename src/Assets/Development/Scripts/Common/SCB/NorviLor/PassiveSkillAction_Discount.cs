/*
 * While active, gives the owner's PlayerWallet a coin raise and a spending discount, and plays
 * feedback when either takes effect. Each part is applied only if the unit has a wallet and the
 * value is above zero. OnDeactive repeats the same checks, so it resets to 0 and detaches only
 * what OnActive attached.
 */
using Mivador;
using SeldaVan;
using Spine.Unity;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_Discount : PassiveSkillActionBase
    {
        public float Discount = 0.2f;
        public float CoinRaise = 0.25f;

        [SerializeField]
        private SkeletonAnimation sfx;

        private PlayerWallet wallet;

        protected override void OnActive(UnitController uc)
        {
            wallet = uc.GetComponent<PlayerWallet>();
            if(wallet != null)
            {
                if(CoinRaise > 0.0f)
                {
                    // Raise and Discount are overwritten rather than added, which is why
                    // deactivation writes 0 instead of subtracting.
                    wallet.Raise = CoinRaise;
                    Share<MessageCenter>.shared.Register("Extra_Coins", ShowExtraCoinEffect);
                }
                if(Discount > 0.0f)
                {
                    wallet.Discount = Discount;
                    wallet.OnSpendCoin += ShowDiscountEffect;
                }
            }
        }

        protected override void OnDeactive(UnitController uc)
        {
            if (wallet != null)
            {
                if (CoinRaise > 0.0f)
                {
                    wallet.Raise = 0.0f;
                    Share<MessageCenter>.shared.UnRegister("Extra_Coins", ShowExtraCoinEffect);
                }
                if (Discount > 0.0f)
                {
                    wallet.Discount = 0.0f;
                    wallet.OnSpendCoin -= ShowDiscountEffect;
                }
            }
        }

        private void ShowDiscountEffect()
        {
            _skill?.Show(Vector3.zero);
        }

        private void ShowExtraCoinEffect(object w, object l)
        {
            // "Extra_Coins" is a global message. Its first argument is the wallet that earned the
            // coins, so events from other wallets are ignored.
            if (!w.Equals(wallet))
            {
                return;
            }

            _skill?.Show(Vector3.zero);
            // Plays "getCoin" once on track 0 of the serialized skeleton, replacing whatever that
            // track was playing.
            sfx.AnimationState.SetAnimation(0, "getCoin", false);
        }
    }
}
