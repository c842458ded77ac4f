/*
 * When play starts, moves this object's renderer onto the TopMost sorting layer; ExecuteInEditMode
 * lets Start run in the editor too.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TestTest : MonoBehaviour
{
	/// <summary>
	/// The inspector slider is limited to 0 to 10.
	/// </summary>
	[Range(0, 10)]
	public float Scale = 1;
	public Spine.Unity.SkeletonAnimation Anim;
	private MaterialPropertyBlock _mpb;

	SCB.SCBEase _ease = new SCB.SCBEase();
	SCB.SCBEase _ease2 = new SCB.SCBEase();

	void Awake22()
	{
		_mpb = new MaterialPropertyBlock();

		_ease.OnEasing += (percent) => { Scale = 1 * percent; };
		_ease.OnFinish += () => 
		{ 
			_ease2.StartEasing(0.1f, SCB.SCBEase.EaseType.linear);
		};

		_ease2.OnEasing += (percent) => { Scale = 1-percent; };
	}

	void OnEnable22()
	{
		_ease.Cancel();
		_ease2.Cancel();
		_ease.StartEasing(0.6f, SCB.SCBEase.EaseType.linear);
		Anim.AnimationName = "";
		Anim.AnimationName = "wind";
 	}

	// Use this for initialization
	void Start()
	{
		GetComponent<Renderer>().sortingLayerName = "TopMost";
	}

	void Update22()
	{
		if (_mpb == null)
		{
			_mpb = new MaterialPropertyBlock();
		}
		var renderer = GetComponent<Renderer>();
		renderer.GetPropertyBlock(_mpb);
		_mpb.SetFloat("_Scale", Scale);
		renderer.SetPropertyBlock(_mpb);
	}
}
