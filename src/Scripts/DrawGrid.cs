/*
 * Draws a grid of lines spaced by size as scene-view gizmos over the area given by this object's
 * scale times size, centred on its position.
 */
using UnityEngine;

public class DrawGrid : MonoBehaviour
{
  public float size = 1.28f;
  public Color color = Color.black;

  private void OnDrawGizmos()
  {
    // A zero step would never advance the loops below.
    if (Mathf.Approximately(size, 0))
    {
      return;
    }
    var transform = this.transform;
    var extents = transform.localScale * size * 0.5f;
    var minPos = new Vector2(transform.position.x - extents.x, transform.position.y - extents.y);
    var maxPos = new Vector2(transform.position.x + extents.x, transform.position.y + extents.y);
    Gizmos.color = color;
    for (var x=minPos.x; x<maxPos.x; x+=size)
    {
      var p0 = new Vector2(x, minPos.y);
      var p1 = new Vector2(x, maxPos.y);
      Gizmos.DrawLine(p0, p1);
    }

    for (var y=minPos.y; y<maxPos.y; y+=size)
    {
      var p0 = new Vector2(minPos.x, y);
      var p1 = new Vector2(maxPos.x, y);
      Gizmos.DrawLine(p0, p1);
    }

    // The loops stop short of maxPos, so these two lines close the right and top edges.
    Gizmos.DrawLine(new Vector2(maxPos.x, minPos.y), new Vector2(maxPos.x, maxPos.y));
    Gizmos.DrawLine(new Vector2(minPos.x, maxPos.y), new Vector2(maxPos.x, maxPos.y));
  }
}
