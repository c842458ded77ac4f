/*
 * Fades a shadow in as this object falls below its starting local height, and keeps the shadow
 * under it on x. When it first collides in 3D with Ground, the script disables itself and switches
 * on the damage, dust and hit objects.
 */
using UnityEngine;

public class MiniChestVisualEffect : MonoBehaviour
{
    public GameObject DustParticle;
    public SpriteRenderer Shadow;
    public GameObject Ground;
    public GameObject BTDamageController;
    public GameObject UnitHit;

    private float _orgY;

    private void Start()
    {
        _orgY = transform.localPosition.y;
    }

    private void Update()
    {
        var c = Shadow.color;
        // Alpha is the fraction of the starting height already fallen; _orgY 2 and y 1 give 0.5. A
        // starting height of 0 divides by zero.
        c.a = Mathf.Clamp01((_orgY - transform.localPosition.y) / _orgY);
        Shadow.color = c;
        var vec = Shadow.gameObject.transform.localPosition;
        vec.x = transform.localPosition.x;
        Shadow.gameObject.transform.localPosition = vec;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject == Ground)
        {
            // Disabling stops Update, so the shadow keeps its last alpha and position.
            enabled = false;
            BTDamageController.SetActive(true);
            DustParticle.SetActive(true);
            UnitHit.SetActive(true);
        }
    }

}
