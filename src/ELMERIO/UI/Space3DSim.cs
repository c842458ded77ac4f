/*
 * Tilts this object about X by SpaceArrangementRoot.Sim3DDegree to fake a 3D view. It stretches Y
 * to counter the tilt. Once at start, it gives its child sprite a sorting order from its position.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class Space3DSim : MonoBehaviour
{
    public static float Sim3DDegree = 30f;
    void Start()
    {
        var t = this.transform;
        t.localEulerAngles = new Vector3( SpaceArrangementRoot.Sim3DDegree , 0 , 0 );
        // At -60 degrees the cosine is 0.5, so Y is doubled and the tilted sprite keeps its
        // apparent height.
        t.localScale = new Vector3( 1.0f , 1 / Mathf.Cos( SpaceArrangementRoot.Sim3DDegree * Mathf.Deg2Rad ) , 1f );

        var position = t.position;
        var sr = GetComponentInChildren<SpriteRenderer>();
        if ( sr != null )
        {
            // Example: y = 1.5 gives sortingOrder -150.
            sr.sortingOrder = SpaceArrangementUtil.Position2SortingOrder( position ); // 越上面层级越低，遮挡他人的显示效果
        }
    }
}
