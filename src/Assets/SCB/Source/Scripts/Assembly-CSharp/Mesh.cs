namespace Delaunay
{
	/// <summary>
	/// 三角剖分的结果: 每3个索引一个三角形
	/// </summary>
	public class Mesh
	{
		public int[] Triangles;
	}
}
