/*
 * Fills a mesh's second and third UV channels so a shader can map each vertex, and the mesh
 * centre, into the obstacle camera's view. ShadowLightEffect.SetupLightSprite writes the shared
 * static camera origin and size. Start fetches or adds the renderer and filter, and UpdateMeshData
 * computes the UVs once from the transform, so those statics must be set before Start runs. Every
 * render the vertex colours are rewritten with the inspector colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class LightMesh : MonoBehaviour {

	// 变色粒子顶点的颜色，可以面板输入（假设随生命周期颜色变化，可以通过该颜色改变着色器控制透明等属性）
	public Color color = new Color(1, 1, 1, 1);

	/// <summary>
	/// Static, so one camera rectangle is shared by every LightMesh.
	/// </summary>
	public static Vector2 obstacleCameraSize;   //变色粒子渲染摄像机正交视角的尺寸
	public static Vector2 obstacleCameraOrigin;  //变色粒子渲染摄像机坐标

	protected List<Vector2> _uv1;			//变色粒子四个顶点的uv坐标
	protected List<Vector2> _centerUV;       //变色粒子中心的uv坐标
	protected List<Color> _color;           //变色粒子顶点颜色

	protected MeshRenderer _meshRenderer;	//插入网格renderer
	protected MeshFilter _meshFilter;		//插入网格Filter
	protected Mesh _mesh;					//网格

	/// <summary>
	/// Half a unit per unit of scale, so a scale of 1 extends 0.5 to each side of the position.
	/// </summary>
	private float UnityMeterPerSize = 1/2f;   //unity中的一个单位对应的实际米数

	// Use this for initialization
	void Start()
	{
		_uv1 = new List<Vector2>();
		_centerUV = new List<Vector2>();
		_color = new List<Color>();
		//添加网格组件
		_meshRenderer = GetComponent<MeshRenderer>();
		_meshFilter = GetComponent<MeshFilter>();

		if (_meshRenderer == null)
		{
			_meshRenderer = gameObject.AddComponent<MeshRenderer>();
			_meshRenderer.castShadows = _meshRenderer.receiveShadows = false;
		}
		if (_meshFilter == null)
		{
			_meshFilter = gameObject.AddComponent<MeshFilter>();
		}

		// Reading mesh rather than sharedMesh gives this object its own mesh instance, so the UV
		// and colour writes below affect only it.
		_mesh = _meshFilter.mesh;

		UpdateMeshData();

	}

	void OnWillRenderObject()//变色粒子顶点的颜色
	{
		// Indexes _color per vertex, which relies on CalculateUV having added one entry for each
		// vertex.
		for (int i = 0; i < _mesh.vertices.Length; i++)
		{
			_color[i] = color;
		}
		_mesh.SetColors(_color);
	}

	//计算uv坐标
	protected virtual void UpdateMeshData()
	{
		if (_meshRenderer == null || _meshFilter == null)
		{
			return;
		}

		CalculateUV();

		_mesh.SetUVs(1, _uv1);
		_mesh.SetUVs(2, _centerUV);
		_mesh.SetColors(_color);
	}

	private void CalculateUV()
	{
		// Inverting once lets each world distance become a fraction of the camera view by
		// multiplication.
		Vector2 sizeInverse = new Vector2(1 / obstacleCameraSize.x, 1 / obstacleCameraSize.y);
		//上下左右四个顶点的世界坐标
		float lightTop = gameObject.transform.position.y + gameObject.transform.localScale.y * UnityMeterPerSize;
		float lightBottom = gameObject.transform.position.y - gameObject.transform.localScale.y * UnityMeterPerSize;
		float lightLeft = gameObject.transform.position.x - gameObject.transform.localScale.x * UnityMeterPerSize;
		float lightRight = gameObject.transform.position.x + gameObject.transform.localScale.x * UnityMeterPerSize;

		// horizonHalf holds the y of the view's top edge, and verticalHalf the x of its left edge.
		// UVs are distances from those edges.
		float horizonHalf = obstacleCameraOrigin.y + obstacleCameraSize.y * 0.5f;
		float verticalHalf = obstacleCameraOrigin.x - obstacleCameraSize.x * 0.5f;

		//四个顶点的uv坐标
		float uvTop = Mathf.Abs(horizonHalf - lightTop) * sizeInverse.y;
		// Example: camera origin (0, 0) and size (10, 5) put the top edge at 2.5. A light at y = 1
		// with scale 1 has lightTop 1.5, so uvTop is 1 / 5 = 0.2, measured down from the top.
		float uvBottom = Mathf.Abs(horizonHalf - lightBottom) * sizeInverse.y;
		float uvLeft = Mathf.Abs(verticalHalf - lightLeft) * sizeInverse.x;
		float uvRight = Mathf.Abs(verticalHalf - lightRight) * sizeInverse.x;

		//中心点的UV坐标
		Vector2 centerUV = new Vector2(Mathf.Abs(verticalHalf - gameObject.transform.position.x) * sizeInverse.x, Mathf.Abs(horizonHalf - gameObject.transform.position.y) * sizeInverse.y);

		//顶点的uv坐标
		_uv1.Add(new Vector2(uvLeft, uvBottom));
		// With the entry above, the corners run left-bottom, right-top, right-bottom, left-top,
		// and this must match the mesh's vertex order. Exactly four are added, for a four-vertex
		// mesh.
		_uv1.Add(new Vector2(uvRight, uvTop));
		_uv1.Add(new Vector2(uvRight, uvBottom));
		_uv1.Add(new Vector2(uvLeft, uvTop));

		//中心点的uv坐标
		_centerUV.Add(new Vector2(centerUV.x, centerUV.y));
		_centerUV.Add(new Vector2(centerUV.x, centerUV.y));
		_centerUV.Add(new Vector2(centerUV.x, centerUV.y));
		_centerUV.Add(new Vector2(centerUV.x, centerUV.y));

		//默认颜色
		for (int i = 0; i < _mesh.vertices.Length; i++)
		{
			// One colour per mesh vertex, so the list length matches what OnWillRenderObject
			// indexes.
			_color.Add(color);
		}
	}
}
