/*
 * Flattens a Tilemap into one mesh. ConvertTilemap builds a mesh from each occupied cell's sprite
 * geometry, offsets it by cell position times gridSize, and combines them all. The result goes on
 * a new sibling object that copies the tilemap renderer's sorting and materials, and the tilemap
 * is then hidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

[RequireComponent(typeof(Grid))]
public class TilemapToMesh : MonoBehaviour
{
  public Texture TileTexture;

  void ConvertTilemap(Tilemap map, Vector2 gridSize)
  {
    var combines = new List<CombineInstance>();
    foreach (var pos in map.cellBounds.allPositionsWithin)
    {
      if (map.HasTile(pos))
      {
        var tile = map.GetTile(pos);
        var spriteTile = map.GetSprite(pos);
        var mesh = new Mesh();
        mesh.vertices = spriteTile.vertices.Select(n => (Vector3)n).ToArray();
        mesh.triangles = spriteTile.triangles.Select(n => (int)n).ToArray();
        mesh.uv = spriteTile.uv;

        var ci = new CombineInstance();
        ci.mesh = mesh;
        // Cell (2,3) with gridSize (1.28,1.28) is placed at (2.56,3.84,0).
        ci.transform = Matrix4x4.Translate(Vector3.Scale(pos, gridSize));
        combines.Add(ci);
      }
    }

    var comMesh = new Mesh();
    // Each instance's transform is applied as the meshes merge into one.
    comMesh.CombineMeshes(combines.ToArray());

    var newGO = new GameObject(string.Format("{0} - combined", map.name));
    newGO.transform.SetParent(map.transform.parent);
    // The combined object sits half a cell up and right of the tilemap's position.
    newGO.transform.position = map.transform.position + Vector3.Scale(Vector2.one * 0.5f, gridSize);
    newGO.AddComponent<MeshFilter>().mesh = comMesh;
    var srcRenderer = map.GetComponent<TilemapRenderer>();
    var dstRenderer = newGO.AddComponent<MeshRenderer>();
    dstRenderer.sortingLayerID = srcRenderer.sortingLayerID;
    dstRenderer.sortingOrder = srcRenderer.sortingOrder;
    dstRenderer.sharedMaterials = srcRenderer.sharedMaterials;
    var props = new MaterialPropertyBlock();
    props.SetTexture("_MainTex", TileTexture);
    // A property block supplies TileTexture as _MainTex without altering the shared materials.
    dstRenderer.SetPropertyBlock(props);
    map.gameObject.SetActive(false);
  }
}
