/*
 * Draws one map area into command buffers. CreateDebugObject builds a quad under a map root from
 * AreaBounds. Render, RenderDoors and RenderMarks then draw that quad, plus door and mark icons
 * placed relative to it. Block must be set before CreateDebugObject, because that method applies
 * it to the renderer. CreateDebugObject must run before UpdateColor, Render or RenderMarks,
 * because it sets the renderer and empties Marks.
 */
using System.Collections.Generic;
using System.Linq;
using SCBUI;
using UnityEngine;
using UnityEngine.Rendering;

public class AreaGUI
{
    public Texture Image;
    public MaterialPropertyBlock Block;
    public IList<Ray> Doors;
    public List<IMapMark> Marks;
    public Bounds AreaBounds;
    public Transform AreaTransform;

    public Transform MapTransform;

    private Renderer renderer;

    public void Destroy()
    {
        if (MapTransform)
        {
            Object.Destroy(MapTransform.gameObject);
        }
    }

    /// <summary>
    /// Writes the color into Block and reapplies it, so only this renderer changes and the shared
    /// material is left as it was.
    /// </summary>
    public void UpdateColor(Color color)
    {
        this.Block.SetColor("_Color", color);
        this.renderer.SetPropertyBlock(this.Block);
    }

    public void CreateDebugObject(Transform root, Mesh quad, Material material)
    {
        var name = this.AreaTransform.name;

        var child = new GameObject(name);
        // 创建矩形
        child.AddComponent<MeshFilter>().mesh = quad;
        var renderer = child.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.SetPropertyBlock(Block);

        this.Marks = new List<IMapMark>();
        this.renderer = renderer;
        MapTransform = child.transform;
        MapTransform.SetParent(root);
        // Scale and position are local to root, so bounds of size (10, 6) centred at (5, 3) give a
        // 10 by 6 quad centred at (5, 3) under root.
        MapTransform.localScale = AreaBounds.size;
        MapTransform.localPosition = AreaBounds.center;
    }

    public void Render(CommandBuffer buffer, Material material)
    {
        buffer.DrawRenderer(this.renderer, material);
    }

    public void RenderDoors(CommandBuffer buffer, Mesh mesh, Material material)
    {
        for (var i = 0; i < this.Doors.Count; i++)
        {
            var door = this.Doors[i];
            // The door origin is taken into the area's local space and added unscaled to the
            // quad's world position. The icon is turned 180 degrees about the Z axis and drawn at
            // twice its mesh size.
            var pos = this.AreaTransform.InverseTransformPoint(door.origin);
            var matrix = Matrix4x4.TRS(this.MapTransform.position + pos,
                Quaternion.AngleAxis(180f, -Vector3.forward), Vector3.one * 2);
            buffer.DrawMesh(mesh, matrix, material);
        }
    }
    
    // 用于第一次打开地图时显示区域的所有标记
    public void RenderMarks(CommandBuffer buffer, Material material, float zoom)
    {
        for (var i = 0; i < this.Marks.Count; ++i)
        {
            var mark = this.Marks[i];
            if (mark.Icon == null || !(mark.ShowAlways || MiniMap.EagleEye))
            {
                continue;
            }

            IMapMark property;
            property = mark;
            // A mark that is not a Component gives null here, and the exception that follows is
            // caught below, so the remaining marks still draw.
            var component = mark as Component;

            try
            {
                var markPos = component.transform.position;
                var position = AreaTransform.InverseTransformPoint(markPos);
                markPos = MapTransform.position + position;

                var size = 4f;
                // Icons that are not ShowAlways grow as zoom drops below 30: at zoom 15 the size
                // is 4 × 30 / 15 = 8.
                if (zoom < 30f && !property.ShowAlways)
                {
                    size *= 30f / zoom;
                }

                var matrix = Matrix4x4.TRS(markPos, Quaternion.identity, Vector3.one * size);
                material.SetTexture("_MainTex", property.Icon.texture);
                // A new Mesh is built from the sprite geometry for each drawn mark on every call,
                // and the per-draw block shows unavailable marks in gray.
                var sprite = new Mesh
                {
                    vertices = property.Icon.vertices.Select(m => new Vector3(m.x, m.y)).ToArray(),
                    triangles = property.Icon.triangles.Select(m => (int) m).ToArray(),
                    uv = property.Icon.uv,
                };
                var block = new MaterialPropertyBlock();
                block.SetTexture("_MainTex", property.Icon.texture);
                block.SetColor("_Color", property.Available ? Color.white : Color.gray);
                buffer.DrawMesh(sprite, matrix, material, 0, -1, block);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("failed to render mark\n" + ex.Message);
            }
        }
    }
}
