/*
 * When the player unit enters, it stops the falling stone's push, gives the player's physics back
 * and disables this component. While the push was still active, it also schedules the stone object
 * to be deactivated one second later, on a shared coroutine runner.
 */
using UnityEngine;
using System.Collections;
using SeldaVan;

public class RobotQ_Cave_FallingStone_centerPart : MonoBehaviour
{
    public RobotQ_Cave_FallingStone FallingStone;

    IEnumerator CoDisable(GameObject go)
    {
        yield return new WaitForSeconds(1);
        go.SetActive(false);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        var uc = collision.GetComponent<UnitController>();
        if (uc != null && uc.gameObject.tag == "Player" && uc.SpecialProperties.Contains("Player"))
        {
            // Checked before _PushPlayer is cleared below, so the deactivation is scheduled only
            // once.
            if (FallingStone._PushPlayer)
            {
                Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoDisable(FallingStone.gameObject));
            }
            FallingStone._PushPlayer = false;
            uc.Body.isKinematic = false;
            enabled = false;
        }
        
    }
}
