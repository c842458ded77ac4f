/*
 * Holds one static buffer of 100 Collider2D slots, shared for reuse.
 */
using UnityEngine;

public class GlobalVariables
{
    public static Collider2D[] ArrayCollider2D = new Collider2D[100];

    public GlobalVariables() { }
}
