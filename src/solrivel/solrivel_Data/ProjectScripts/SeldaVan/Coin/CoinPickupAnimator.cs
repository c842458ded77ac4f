/*
 * Plays AnimName once on the coin's Spine skeleton. After waitTime it loops AnimName_standby at
 * 0.3 speed. Each LateUpdate it checks the active camera follower, and once that follower is
 * close, the coin is picked up for the follower's unit and destroyed.
 */
using System.Collections;
using UnityEngine;

public class CoinPickupAnimator : MonoBehaviour
{
    public float waitTime = 1.5f;
    public string AnimName = "few";
    IEnumerator Start()
    {
        var spine = GetComponent<Spine.Unity.SkeletonAnimation>();
        if (spine == null)
        {
            Debug.LogError("Can't get skeleton animator! in: " + gameObject.name);
            yield break;
        }

        spine.AnimationState.SetAnimation(0, AnimName, false);

        yield return new WaitForSeconds(waitTime);

        spine.AnimationState.SetAnimation(0, AnimName + "_standby", true);
        
        spine.timeScale = 0.3f;
    }

    void LateUpdate()
    {
        if (!CameraFollower.active) return;

        // Compares squared distance: 0.7 means a radius of about 0.84 units.
        if (Vector3.SqrMagnitude(transform.position - CameraFollower.active.transform.position) < 0.7f)
        {
            AutoPickup();
            Destroy(gameObject);
        }
    }

    void AutoPickup()
    {
        var pickup = GetComponent<NorviLor.SupplyPickUp>();
        var uc = CameraFollower.active.GetComponent<SeldaVan.UnitController>();
        if (pickup && uc)
        {
            pickup.Mgr = uc.Items;
            pickup.TriggerUnitController = uc;
            // The pickup's own message is suppressed because a PlayerPickupCoin message with the
            // coin value is sent below instead.
            pickup.PostPlayerPickupMessage = false;
            pickup.OnPickUp();
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("PlayerPickupCoin", uc, new SeldaVan.CoinRecord
            {
                Value = pickup.GoldCoins
            });
        }
    }
}
