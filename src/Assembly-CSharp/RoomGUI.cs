/*
 * Shows one room as the union of its AreaGUI boxes. InitCollider measures that union once and
 * stores its size and centre relative to the transform, so Bounds and the cyan gizmo follow the
 * room as Position or Move shift it.
 */
using System.Collections.Generic;
using ProceduralDungeon;
using UnityEngine;

public class RoomGUI : MonoBehaviour, ISeparatible
{
    public List<AreaGUI> Areas = new List<AreaGUI>();

	private Vector3 offset;

	private Vector3 size;

	public Dictionary<Door, Transform> DoorMap = new Dictionary<Door, Transform>();

    public bool Fixed
    {
        get;
        set;
    }

    public bool Visible
    {
        get;
        set;
    }

    public Vector2 Direction
    {
        get
        {
            return Vector2.zero;
        }
    }

    public Bounds Bounds
    {
        get
        {
            // The box is zero-sized at the transform until InitCollider has run.
            return new Bounds(base.transform.position + this.offset, this.size);
        }
    }

    public Vector2 Position
    {
        get
        {
            return base.transform.position;
        }
        set
        {
            // Assigning a Vector2 sets the transform's z to 0.
            base.transform.position = value;
        }
    }

    public Color Color
    {
        get
        {
            // Uses the first area's block color, so Areas must not be empty.
            return this.Areas[0].Block.GetColor("_Color");
        }
    }

    public void InitCollider()
    {
        Bounds bounds = default(Bounds);
        for (int i = 0; i < this.Areas.Count; i++)
        {
            if (i == 0)
            {
                // Starting from the first area keeps the default bounds, centred on the world
                // origin, out of the union; with no areas, the size stays zero.
                bounds = this.Areas[i].AreaBounds;
            }
            else
            {
                bounds.Encapsulate(this.Areas[i].AreaBounds);
            }
        }
        this.size = bounds.size;
        // Stored in local space, so the box moves with the transform.
        this.offset = base.transform.InverseTransformPoint(bounds.center);
    }

	public void ChangeColor(Color color)
	{
		for (int i = 0; i < this.Areas.Count; i++)
		{
			this.Areas[i].UpdateColor(color);
		}
	}

	public void Move(Vector2 delta, float gridSize)
	{
		Fixed = true;
		base.transform.position += (Vector3)delta;
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(base.transform.position + this.offset, this.size);
	}
}
