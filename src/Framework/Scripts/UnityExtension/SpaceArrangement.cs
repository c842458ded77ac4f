/*
 * Gives renderers a sorting order from their on-screen height, so that higher objects draw behind
 * lower ones. It can also set Z from height. By default it sorts once in Start and then disables
 * itself. With UpdateEveryFrame it stays enabled and re-sorts every second frame in Update or
 * LateUpdate. SortOrder walks this object's hierarchy breadth-first, giving every renderer the
 * same rule. A child with its own SpaceArrangement is handed to that component, which sorts it
 * with its own settings. Static buffers are shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class SpaceArrangement : MonoBehaviour
{
    /// <summary>
    /// When true, Background-layer renderers are sorted too instead of skipped.
    /// </summary>
    public bool ForceUpdateOrder = false;
    public bool UpdateEveryFrame = false;
    public bool UseLateUpdate = false;
    public bool UpdateZ = false;
    public bool UpdateSortingOrder = true;
    /// <summary>
    /// When set, order and Z come from this object's position (plus the TranslateZOffset) instead
    /// of each renderer's own.
    /// </summary>
    public GameObject Owner;
    public int OrderOffset = 0;

    /// <summary>
    /// Holds the smallest order from the last Sort; a Proxy user copies this value.
    /// </summary>
    public int SortingOrder { get; set; }
    /// <summary>
    /// When set, every renderer takes the proxy's stored SortingOrder, keeping it in one layer with
    /// the proxy.
    /// </summary>
    public SpaceArrangement Proxy { get; set; }

    public float Offset => Owner ? Owner.transform.localPosition.y : 0;

    TranslateZOffset _tz;

    void Awake()
    {
        if (GetComponents<SpaceArrangement>().Length > 1)
        {
            Debug.LogError("More than 1 SpaceArrangement on " + name, gameObject);
        }

        // The layer id is looked up once and cached statically for all instances.
        if (backgroundLayerId < 0) backgroundLayerId = SortingLayer.NameToID(backgoundLayer);
    }

    void Start()
    {
        // The offset is fetched here, so a SortOrder call that runs before Start ignores it.
        _tz = GetComponent<TranslateZOffset>();
        if (!UpdateEveryFrame)
        {
            Sort();
            // Disabling stops Update and LateUpdate, so a static object is sorted exactly once.
            enabled = false;
        }
    }

    /// <summary>
    /// Children are handled before their parent, and the tag picks the treatment.
    /// </summary>
    void UpdatePositionRecursive(Transform tf)
    {
        foreach (Transform item in tf)
        {
            UpdatePositionRecursive(item);
        }
        if (string.IsNullOrEmpty(tf.tag)) return;
        switch (tf.tag)
        {
            case "shadowCaster":
                {
                    // Moves the object under the ground and flattens it to local z 0.
                    tf.SetParent(SpaceArrangementRoot.current.GameObjectGround.transform);
                    var pos = tf.localPosition;
                    pos.z = 0;
                    tf.localPosition = pos;
                    break;
                }
            case "sim3DSprite":
                {
                    // Applies the same tilt and Y stretch as Space3DSim.
                    tf.localEulerAngles = new Vector3(SpaceArrangementRoot.Sim3DDegree, 0, 0);
                    tf.localScale = new Vector3(1.0f, 1 / Mathf.Cos(SpaceArrangementRoot.Sim3DDegree * Mathf.Deg2Rad), 1f);

                    var position = tf.position;
                    var sr = tf.GetComponentInChildren<SpriteRenderer>();
                    if (sr != null)
                    {
                        sr.sortingOrder = SpaceArrangementUtil.Position2SortingOrder(sr.transform.position); // 越上面层级越低，遮挡他人的显示效果
                    }
                }
                break;
            default:
                {
                    var position = tf.position;
                    var renderer = tf.GetComponentInChildren<Renderer>();
                    if (renderer != null && renderer.sortingLayerName.Equals("Default"))
                    { //暂无地面独立层
                        var sr = renderer as SpriteRenderer;
                        if (sr != null && sr.sprite != null)
                        { // 统一按照脚底坐标计算 sortingOrder (Position2SortingOrder要求被计算坐标点保持在地面水平)
                            // Lowers the point by the sprite's pivot height times the sine of its
                            // Z rotation, so sorting uses the foot. An unrotated sprite has sine 0
                            // and is not moved.
                            position.y -= (sr.sprite.pivot.y * sr.sprite.rect.height) * Mathf.Sin(Mathf.Deg2Rad * renderer.gameObject.transform.eulerAngles.z);
                        }
                        renderer.sortingOrder = SpaceArrangementUtil.Position2SortingOrder(position);
                    }
                }
                break;
        }
    }

    void LateUpdate()
    {
        if (!UseLateUpdate) return;

        if (OtherFrame()) Sort();
    }

    void Update()
    {
        if (UseLateUpdate) return;

        if (OtherFrame()) Sort();
    }

    bool OtherFrame()
    {
        // True on even frames, so each sort runs every second frame.
        return Time.frameCount % 2 == 0;
    }

    void Sort()
    {
        if (UpdateSortingOrder) SortingOrder = SortOrder();
        if (UpdateZ)
        {
            // Example: y = 3 gives z = 0.03.
            transform.position = SpaceArrangementUtil.UpdateZbyPosition(Owner == null ? transform.position : Owner.transform.position);
        }
    }

    static int backgroundLayerId = -1;
    const string backgoundLayer = "Background";
    /// <summary>
    /// Orders the renderers on t itself (or on this transform) and returns the smallest order. It
    /// then hands each child to SortOrder. A child that has another SpaceArrangement is sorted by
    /// that component, and 0 is returned for it.
    /// </summary>
    public int SortOrderRecursive( Transform t = null  )
    {
        var addPosition = Vector3.zero;
        // Tracks the smallest order given; it stays int.MaxValue when no renderer is sorted.
        var maxOrder = int.MaxValue;
        if ( _tz != null )
        {
            addPosition.y += _tz.OffsetY;
        }

        if ( !t )
        {
            t = transform;
        }
        else // 孩子如果也有自己的 SpaceArrangement , 从下往上计算
        {
            var spaceArrangement = t.GetComponent<SpaceArrangement>();
            if ( spaceArrangement != null && spaceArrangement != this )
            {
                spaceArrangement.SortOrder();
                return 0;
            }
        }

        if ( renderers == null ) renderers = new List<Renderer>(4);
        t.GetComponents(renderers);
        for ( int index = 0 ; index < renderers.Count ; index++ )
        {
            var item = renderers[index];
            if ( !ForceUpdateOrder && item.sortingLayerName.Equals( backgoundLayer ) )
            { // sorting order 计算过滤掉背景层
                continue;
            }
            // The offset only takes effect through Owner. Example: Owner y 2, OffsetY 0.5 gives
            // -250, and with OrderOffset 10 the result is -240.
            var order = Proxy ? Proxy.SortingOrder : SpaceArrangementUtil.Position2SortingOrder( Owner == null ? item.transform.position : Owner.transform.position + addPosition );
            order += OrderOffset;
            if ( order < maxOrder ) maxOrder = order;
            item.sortingOrder = order;
        }

        for ( int childIndex = 0 ; childIndex < t.childCount ; childIndex++ )
        {
            SortOrder( t.GetChild( childIndex ) );
        }
        return maxOrder;
    }

    /// <summary>
    /// The queue is per instance. The renderer and child lists are static buffers reused to avoid
    /// allocation. The outer pass has finished reading renderers before the nested call at a child
    /// arrangement, and it reads childArrangements only before that call.
    /// </summary>
    Queue<Transform> sortQueue;
    static List<Renderer> renderers;
    static List<SpaceArrangement> childArrangements;
    /// <summary>
    /// Works breadth-first from t or this transform. Children without their own arrangement are
    /// queued and sorted with this component's Owner, Proxy and offsets. The return value is the
    /// smallest order given, and Sort stores it.
    /// </summary>
    public int SortOrder(Transform t = null)
    {
        var addPosition = Vector3.zero;
        var maxOrder = int.MaxValue;
        if (_tz != null)
        {
            addPosition.y += _tz.OffsetY;
        }

        if (!t)
        {
            t = transform;
        }

        if ( sortQueue == null ) sortQueue = new Queue<Transform>(64);
        sortQueue.Enqueue(t);
        while ( sortQueue.Count > 0)
        {
            t = sortQueue.Dequeue();
            if ( renderers == null ) renderers = new List<Renderer>(4);
            renderers.Clear();
            t.GetComponents( renderers );
            for ( int index = 0 ; index < renderers.Count ; index++ )
            {
                var item = renderers[ index ];
                // Compares the cached layer id rather than the layer name.
                if ( !ForceUpdateOrder && item.sortingLayerID == backgroundLayerId )
                { // sorting order 计算过滤掉背景层
                    continue;
                }
                var order = Proxy ? Proxy.SortingOrder : SpaceArrangementUtil.Position2SortingOrder( Owner == null ? item.transform.position : Owner.transform.position + addPosition );
                order += OrderOffset;
                if ( order < maxOrder ) maxOrder = order;
                item.sortingOrder = order;
            }

            for ( int childIndex = 0 ; childIndex < t.childCount ; childIndex++ )
            {
                var child = t.GetChild( childIndex );
                if ( childArrangements == null ) childArrangements = new List<SpaceArrangement>(2);
                else childArrangements.Clear();
                child.GetComponents(childArrangements);
                // 只对孩子中的第一个 SpaceArrangement 开始计算
                if ( childArrangements.Count > 0 && childArrangements[ 0] != this  )
                {
                    childArrangements[0].SortOrder();
                }
                else
                { // 没有自己的 sorting 的子对象会一起计算
                    sortQueue.Enqueue(child);
                }
            }
        }
        return maxOrder;
    }
}

public static class SpaceArrangementUtil
{
    public static int Position2SortingOrder(Vector3 pos)
    {
        // The cast truncates toward zero: y 1.234 gives -123, and y -0.005 gives 0.
        return -(int)(pos.y * 100);//基于越上面层级越低的原则
    }

    public static Vector3 UpdateZbyPosition(Vector3 pos)
    {
        // Depth follows height at a hundredth of a unit.
        pos.z = pos.y / 100f;
        return pos;
    }
}
