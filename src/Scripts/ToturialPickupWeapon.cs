/*
 * Tutorial hint that stays registered with MessageCenter while enabled. When a
 * SYSTEM_PLAYER_ADD_WEAPON message arrives, it shows Mark and bounces it to local y TargetY over
 * half a second. It then disables itself, which unregisters it so the hint plays once.
 */
using UnityEngine;
using Mivador;
using SeldaVan;
using UnitSpawn;

public class TutorialPickupWeapon : MonoBehaviour
{
    public GameObject Mark;
    public float TargetY;

    private void OnEnable()
    {
        Share<MessageCenter>.shared.Register(this, true);
    }

    private void OnDisable()
    {
        Share<MessageCenter>.shared.UnRegister(this, false);
    }

    [OnMessage("SYSTEM_PLAYER_ADD_WEAPON")]
    private void OnPlayerAddWeapon(object w, object l)
    {
        if (Mark == null)
        {
            return;
        }
        Mark.SetActive(true);
        var tween = LeanTween.moveLocalY(Mark, TargetY, 0.5f);
        tween.setOnComplete(()=>
            {
                this.enabled = false;
            });
        tween.setEaseOutBounce();
    }
}
