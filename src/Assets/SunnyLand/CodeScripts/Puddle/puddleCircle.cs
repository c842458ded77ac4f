/*
 * Sets a PlayerGroundState to Water while a Player- or Piggy-tagged collider is inside this
 * trigger, and back to Ground when it leaves.
 */
using UnityEngine;

public class puddleCircle : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            // Only Player-tagged objects are handled on entry; Piggy objects get Water from
            // OnTriggerStay2D on later physics steps.
            collision.gameObject.GetComponent<PlayerGroundState>().groundState = PlayerGroundState.GroundState.Water;
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Water is set again on every physics step of overlap. When two puddles overlap, leaving
        // one sets Ground, and the other puddle's stay call restores Water.
        if (collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Piggy"))
        {
            PlayerGroundState tmpState = collision.gameObject.GetComponent<PlayerGroundState>();
            if (tmpState != null)
            {
                tmpState.groundState = PlayerGroundState.GroundState.Water;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player") || collision.gameObject.CompareTag("Piggy"))
        {
            PlayerGroundState tmpState = collision.gameObject.GetComponent<PlayerGroundState>();
            if (tmpState != null)
            {
                tmpState.groundState = PlayerGroundState.GroundState.Ground;
            }
        }
    }
}
