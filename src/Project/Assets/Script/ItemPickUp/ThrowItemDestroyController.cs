/*
 * Destroys its object duration seconds after Start.
 */
using UnityEngine;

public class ThrowItemDestroyController : MonoBehaviour
{
    public float duration = 1;
    private float eplasedTime;

    private void Start()
    {
        Destroy(gameObject, duration);
    }
}
