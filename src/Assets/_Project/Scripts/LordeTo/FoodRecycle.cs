/*
 * Lets the player give up a takeaway food item from the inventory of the unit the camera follows,
 * in exchange for an effect. HasFood tells whether any TakeAwayPickup is held. ChooseRandomFood or
 * ChooseFood picks one food, puts a confirm option and a cancel option into the Fungus menu
 * dialog, and returns the item's title. OfferFood is called afterwards with that title: it finds
 * the item again, looks up its Config by DbId, applies the effect and removes the item.
 */
using Fungus;
using Mivador;
using SeldaVan;
using NorviLor;
using System;
using System.Linq;
using UnityEngine;

namespace LordeTo
{
    public class FoodRecycle : MonoBehaviour
    {
        /// <summary>
        /// Selects the branch taken in ApplyEffect.
        /// </summary>
        public enum FoodEffect
        {
            Coin,
            Item,
            FireProof,
            MoveSpeed,
            RollRecovery
        }

        /// <summary>
        /// One entry per food DbId. Count is the coin amount for Coin (truncated to int) and the
        /// property value for MoveSpeed and RollRecovery. Prefabs is read only by Item.
        /// </summary>
        [Serializable]
        public class Config
        {
            public string ItemName;
            public int DbId;
            public FoodEffect Effect;
            public float Count;
            public GameObject[] Prefabs;
        }

        /// <summary>
        /// Sent through MessageCenter, with the food item, only when the applied effect was queued
        /// as a pending buff.
        /// </summary>
        public const string StartMessage = "Player_Recycle_Food_Start";
        public const string EndMessage = "Player_Recycle_Food_End";
#pragma warning disable 649

        [SerializeField]
        private Config[] configurations;

        [SerializeField]
        private Transform spawnPoint;
#pragma warning restore 649

        /// <summary>
        /// Returns false when no unit is followed or it has no UnitController, so callers can check
        /// it before ChooseRandomFood.
        /// </summary>
        public bool HasFood()
        {
            if(CameraFollower.active)
            {
                var uc = CameraFollower.active.GetComponent<UnitController>();
                if(uc)
                {
                    return uc.Items.AllItems.Any(m => m is TakeAwayPickup);
                }
            }

            return false;
        }

        /// <summary>
        /// Expects at least one food: integer Random.Range excludes the upper bound, so 3 foods
        /// give idx 0..2, but 0 foods make ElementAt(0) throw ArgumentOutOfRangeException.
        /// </summary>
        public string ChooseRandomFood(Flowchart flowchart, string confirmBlock, string cancelBlock)
        {
            var uc = CameraFollower.active.GetComponent<UnitController>();
            var items = uc.Items.AllItems.Where(m => m is TakeAwayPickup);
            var idx = UnityEngine.Random.Range(0, items.Count());
            var item = items.ElementAt(idx) as TakeAwayPickup;

            var mneu = MenuDialog.GetMenuDialog();
            var a = flowchart.FindBlock(confirmBlock);
            var b = flowchart.FindBlock(cancelBlock);

            // Options are added only when the dialog and both blocks exist; the title is returned
            // either way.
            if(mneu && a && b)
            {
                mneu.SetActive(true);
                mneu.AddOption(item.Title, true, false, a);

                string goodsCancel = LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "取消");
                mneu.AddOption(goodsCancel, true, false, b);
            }
            return item.Title;
        }

        /// <summary>
        /// First throws InvalidOperationException when no held food has this DbId.
        /// </summary>
        public string ChooseFood(int dbId, Flowchart flowchart, string confirmBlock, string cancelBlock)
        {
            var uc = CameraFollower.active.GetComponent<UnitController>();
            var item = uc.Items.AllItems.Where(m => (m is TakeAwayPickup) && ((m as TakeAwayPickup).DbId == dbId)).First() as TakeAwayPickup;

            var mneu = MenuDialog.GetMenuDialog();
            var a = flowchart.FindBlock(confirmBlock);
            var b = flowchart.FindBlock(cancelBlock);

            if(mneu && a && b)
            {
                mneu.SetActive(true);
                mneu.AddOption(item.Title, true, false, a);

                string goodsCancel = LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", "取消");
                mneu.AddOption(goodsCancel, true, false, b);
            }
            return item.Title;
        }

        /// <summary>
        /// Matches by title, so when two foods share a title the first in AllItems is used. The
        /// item is consumed only when a Config with its DbId exists; otherwise nothing happens.
        /// </summary>
        public void OfferFood(string title)
        {
            var uc = CameraFollower.active.GetComponent<UnitController>();
            var item = uc.Items.AllItems.Where(m => m is TakeAwayPickup).Cast<TakeAwayPickup>().Where(m => m.Title.Equals(title)).First();
            var effect = configurations.Where<Config>(m => m.DbId == item.DbId);
            if(effect.Any())
            {
                if(ApplyEffect(item, effect.First(), uc))
                {
                    Share<MessageCenter>.shared.SendMessage(StartMessage, item, null);
                }
                uc.Items.RemoveITem(item);
            }
        }

        /// <summary>
        /// Returns true only for FireProof, MoveSpeed and RollRecovery, which are queued on the
        /// unit as pending buffs named after the food; Coin and Item take effect at once and return
        /// false.
        /// </summary>
        private bool ApplyEffect(TakeAwayPickup item, Config config, UnitController uc)
        {
            var message = false;

            // method, content, count
            switch(config.Effect)
            {
                case FoodEffect.Coin:
                    var po = uc.GetComponent<PlayerWallet>();
                    // The cast truncates, e.g. Count 2.7 pays 2 coins.
                    if(po) po.Gain((int)config.Count, PlayerWallet.Currency.Coin);
                    break;

                case FoodEffect.Item:
                    // Prefabs must not be empty: Range(0, 0) gives 0 and Prefabs[0] then throws.
                    var rand = UnityEngine.Random.Range(0, config.Prefabs.Length);
                    SpawnItem.Create(config.Prefabs[rand], transform, spawnPoint, false);
                    break;

                case FoodEffect.FireProof:
                    message = true;
                    uc.AddPending(new PendingImmue {
                        Name = item.CoverFlowName,
                        Buff = BuffMgr.BuffEnum.FIRE
                    });
                    break;

                case FoodEffect.MoveSpeed:
                    message = true;
                    uc.AddPending(new PendingProperty {
                        Name = item.CoverFlowName,
                        Icon = item.Icon,
                        Key = "IncreaseMoveSpeed",
                        Value = config.Count
                    });
                    break;

                case FoodEffect.RollRecovery:
                    message = true;
                    uc.AddPending(new PendingProperty {
                        Name = item.CoverFlowName,
                        Icon = item.Icon,
                        Key = "IncreaseRollIncSpeed",
                        Value = config.Count
                    });
                    break;
            }

            return message;
        }
    }
}
