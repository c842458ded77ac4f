/*
 * Inspector fields holding corridor-generation values for inspection. Only Points is drawn, as
 * small red wire spheres in the scene view.
 */
using UnityEngine;

public class CorridorDebug : MonoBehaviour
{
    public Vector2[] Doors, Points;
    public Vector2 P0, P1;
    public float Length;
    public int Count;
    public Vector2 dir, lastDir;
    public float Angle;
    public Texture2D fogTexture;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        foreach (var pos in Points)
        {
            Gizmos.DrawWireSphere(pos, 0.05f);
        }
    }
}
