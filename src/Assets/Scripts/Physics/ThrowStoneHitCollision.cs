/*
 * Turns off DamageDetection when the stone physically collides with anything whose layer name
 * contains neither Player nor Enemy.
 */
using UnityEngine;

public class ThrowStoneHitCollision : MonoBehaviour
{
    public GameObject DamageDetection;

    private void OnCollisionEnter2D(Collision2D other)
    {
        var layer = LayerMask.LayerToName(other.gameObject.layer);
        if (layer.Contains("Player")
            || layer.Contains("Enemy"))
        {
            return;
        }
        if (DamageDetection != null)
        {
            DamageDetection.SetActive(false);
        }
    }
}
