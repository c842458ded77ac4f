/*
 * Delaunay triangulation of 2D points. Points are inserted one at a time into a large enclosing
 * triangle. Each insertion removes every triangle whose circumcircle contains the new point and
 * refills the hole with triangles fanned from it. Coordinates are copied into double arrays with
 * three extra slots for the enclosing corners, and triangles using those corners are dropped at
 * the end. Collinear input falls back to overlapping degenerate triples so that neighbouring
 * points still share triangles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Delaunay
{
	/// <summary>
	/// Delaunay 三角剖分 (Bowyer-Watson)
	/// </summary>
	public class Triangulator
	{
		/// <summary>
		/// 三角剖分给定的点, 结果的三角形索引指向输入数组 (逆时针, 重复的点被忽略)
		/// </summary>
		public Mesh CreateInfluencePolygon(Vector2[] vertices)
		{
			int n = vertices.Length;
			var mesh = new Mesh();
			if (n < 3)
			{
				mesh.Triangles = new int[0];
				return mesh;
			}

			// 包含所有点的超级三角形, 顶点索引为 n, n+1, n+2
			Vector2 min = vertices[0], max = vertices[0];
			foreach (var v in vertices)
			{
				min = Vector2.Min(min, v);
				max = Vector2.Max(max, v);
			}
			// The floor of 1 keeps the enclosing triangle valid when all points coincide. Points
			// spanning 4 by 2 give delta 4, placing the corners 80 units out sideways.
			double delta = Mathf.Max(max.x - min.x, max.y - min.y, 1f);
			double midX = (min.x + max.x) * 0.5, midY = (min.y + max.y) * 0.5;
			var xs = new double[n + 3];
			var ys = new double[n + 3];
			for (int i = 0; i < n; i++)
			{
				xs[i] = vertices[i].x;
				ys[i] = vertices[i].y;
			}
			xs[n] = midX - 20 * delta; ys[n] = midY - delta;
			xs[n + 1] = midX + 20 * delta; ys[n + 1] = midY - delta;
			xs[n + 2] = midX; ys[n + 2] = midY + 20 * delta;

			var triangles = new List<int[]> { new[] { n, n + 1, n + 2 } };
			var edges = new Dictionary<long, int>();
			for (int p = 0; p < n; p++)
			{
				if (IsDuplicate(vertices, p))
					continue;

				var bad = triangles.FindAll(t => InCircumcircle(xs, ys, t, p));
				edges.Clear();
				foreach (var t in bad)
				{
					for (int e = 0; e < 3; e++)
					{
						int a = t[e], b = t[(e + 1) % 3];
						// The smaller index goes into the high 32 bits, so both directions of an
						// edge share one key: (5,2) and (2,5) both give 2<<32|5.
						long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
						edges.TryGetValue(key, out var count);
						edges[key] = count + 1;
					}
				}
				triangles.RemoveAll(t => bad.Contains(t));

				// 空洞的边界 (只属于一个坏三角形的边) 与新点组成新三角形
				foreach (var t in bad)
				{
					for (int e = 0; e < 3; e++)
					{
						// The Cross sign picks the order that makes each new triangle
						// counterclockwise, which InCircumcircle's positive-determinant test
						// requires.
						int a = t[e], b = t[(e + 1) % 3];
						long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
						// A count of 1 marks the hole boundary. Edges shared by two removed
						// triangles are inside the hole and are not reused.
						if (edges[key] == 1)
							triangles.Add(Cross(xs, ys, a, b, p) > 0 ? new[] { a, b, p } : new[] { b, a, p });
					}
				}
			}

			var result = new List<int>();
			foreach (var t in triangles)
			{
				if (t[0] < n && t[1] < n && t[2] < n)
					result.AddRange(t);
			}

			// 所有点共线时没有三角形: 沿直线排序, 相邻的三个点组成 (退化的) 三角形, 使相邻点仍然相连
			if (result.Count == 0)
			{
				var order = new List<int>();
				for (int i = 0; i < n; i++)
				{
					if (!IsDuplicate(vertices, i))
						order.Add(i);
				}
				var dir = vertices[order[order.Count - 1]] - vertices[order[0]];
				// Sorting by projection onto the first-to-last direction puts the points in order
				// along the line.
				order.Sort((a, b) => Vector2.Dot(vertices[a], dir).CompareTo(Vector2.Dot(vertices[b], dir)));
				for (int i = 0; i + 2 < order.Count; i++)
					result.AddRange(new[] { order[i], order[i + 1], order[i + 2] });
			}
			mesh.Triangles = result.ToArray();
			return mesh;
		}

		static bool IsDuplicate(Vector2[] vertices, int index)
		{
			for (int i = 0; i < index; i++)
			{
				if ((vertices[i] - vertices[index]).sqrMagnitude < 1e-8f)
					return true;
			}
			return false;
		}

		static double Cross(double[] xs, double[] ys, int a, int b, int c)
		{
			return (xs[b] - xs[a]) * (ys[c] - ys[a]) - (ys[b] - ys[a]) * (xs[c] - xs[a]);
		}

		// 三角形为逆时针, 点在外接圆内时行列式为正
		static bool InCircumcircle(double[] xs, double[] ys, int[] t, int p)
		{
			double ax = xs[t[0]] - xs[p], ay = ys[t[0]] - ys[p];
			double bx = xs[t[1]] - xs[p], by = ys[t[1]] - ys[p];
			double cx = xs[t[2]] - xs[p], cy = ys[t[2]] - ys[p];
			double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
				- (bx * bx + by * by) * (ax * cy - cx * ay)
				+ (cx * cx + cy * cy) * (ax * by - bx * ay);
			return det > 0;
		}
	}
}
