/*
 * Plays a gem's collect animation once a touching collider is close enough, then destroys the
 * gem's parent object three seconds later.
 */
using UnityEngine;
public class Gem : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        Collect(other);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        Collect(other);
    }

    void Collect(Collider2D other)
    {
        // This is a squared distance, so 0.3 means about 0.55 units; OnTriggerStay2D keeps
        // retrying while the contact lasts.
        float distance = Vector2.SqrMagnitude(other.transform.position - transform.position);
        if (distance > 0.3f)
        {
            return;
        }
        Animator anim = GetComponent<Animator>();
        if (anim)
        {
            anim.SetTrigger("collect");
            Destroy(transform.parent.gameObject, 3);
        }
        this.enabled = false;
    }
}
