/*
 * Holds fog geometry for WarFogEffect to draw with one transform and one property block. Callers
 * fill Matrices, and optionally UVs with four entries per quad. Combine then bakes them into
 * meshes of at most 10000 quads and clears the inputs. CreateFogQuad instead makes a ready task:
 * one textured quad stretched over a bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class DrawMeshTask {
	public List<Mesh> CombinedMeshes;
	public List<Matrix4x4> Matrices;
	public MaterialPropertyBlock Block;
	public List<Vector2> UVs;
	public Matrix4x4 Transform;

	public DrawMeshTask() {
		Transform = Matrix4x4.identity;
		CombinedMeshes = new List<Mesh>();
		Matrices = new List<Matrix4x4>();
		Block = new MaterialPropertyBlock();
	}

	public static DrawMeshTask CreateFogQuad(Texture texture, Bounds bounds) {
		var mesh = WarFog.GraphicsUtils.CreateQuad();
		// The initializer adds to the list the constructor created.
		var task = new DrawMeshTask {CombinedMeshes = { mesh }};
		task.Block.SetTexture("_MainTex", texture);
		// Scales the quad by the bounds size, so it covers the bounds exactly.
		task.Transform = Matrix4x4.TRS(bounds.center, Quaternion.identity, bounds.size);
		return task;
	}

	void UpdateUV(Mesh mesh, int index) {
		var vList = new List<Vector2>();
		for (int i = 0; i < 4; i++) {
			// Quad index n uses UV entries 4n to 4n+3.
			vList.Add(UVs[index * 4 + i]);
		}
		mesh.SetUVs(0, vList);
	}

	public void Combine() {
		int count;
		// Example: 25000 matrices give parts 2 and count 5000, so chunks of 10000, 10000 and 5000.
		var parts = Math.DivRem(Matrices.Count, 10000, out count);
		var combines = new List<int>(parts + 1);
		for (int i = 0; i < parts; i++) combines.Add(10000);
		if (count > 0) combines.Add(count);
		int index = 0, start = 0;
		for (; index < combines.Count; index++) {
			var combine = combines[index];
			var mesh = Combine(start, combine);
			CombinedMeshes.Add(mesh);
			start += combine;
		}
		// Clearing the inputs means a second Combine adds no meshes unless new matrices are added.
		UVs?.Clear();
		Matrices.Clear();
	}

	Mesh Combine(int startIndex, int count) {
		var mesh = new Mesh();
		var combine = new List<CombineInstance>(count);
		for (int i = 0; i < count; i++) {
			var matrix = Matrices[startIndex + i];
			var m = WarFog.GraphicsUtils.CreateQuad();
			if (UVs != null) UpdateUV(m, startIndex + i);
			
			var ci = new CombineInstance {mesh = m, transform = matrix};
			combine.Add(ci);
		}

		mesh.CombineMeshes(combine.ToArray());
		return mesh;
	}
}
