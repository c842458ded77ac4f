/*
 * In Start, registers itself once with MiniMap as a mark, passing the Area found on this object or
 * on a parent. The icon and the always-shown flag come from the inspector.
 */
using LordeTo;
using UnityEngine;

public class MiniMapCustomMark : MonoBehaviour, IMapMark
{
	[Header("小地图图标")]
	[SerializeField]
	private Sprite icon;

	[Header("是否持续显示")]
	[SerializeField]
	private bool show_always;

	public Sprite Icon
	{
		get
		{
			return this.icon;
		}
	}

	public bool ShowAlways
	{
		get
		{
			return this.show_always;
		}
	}

    public bool Available
    {
        get;
        set;
    } = true;

    private void Start()
	{
		MiniMap.AddMark(this, base.GetComponentInParent<Area>());
	}
}
