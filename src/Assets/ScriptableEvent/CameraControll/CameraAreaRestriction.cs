/*
 * Keeps the camera inside a rectangular region around this object. SetRestrictArea shrinks the
 * visible bound (CameraBoundSize) by the camera's half-extents, which gives Area, the box the
 * camera centre may occupy. Area is recomputed on enable, on the resolution-change message, and in
 * every LateUpdate while RealtimeAdjustment is set. CoRestrict waits until a main camera and a
 * "Player"-tagged object exist, then registers with that player's CameraFollower.
 * GetRestrictionPosition clamps a point into Area. Area is stored relative to this object, so
 * every query adds transform.position first.
 */
using System.Collections;
using BehaviorDesigner.Runtime;
using UnityEngine;


/// <summary>
/// 相机区域限制，包括作用区域和最大可视范围
/// </summary>
public class CameraAreaRestriction : MonoBehaviour
{
    [Header("激活时是否需要强制对焦至中心")]
    public bool ResetOnEnable;
    [Header("强制补间至限位区")]
    public bool ForceEaseToArea;
    [Header("插值速度")]
    public float LerpSpeed = 3;
    [Header("停止强制补间限位距离")]
    public float StopForceEaseDistance = 0.2f;
    [Header("相机自身移动范围")]
    [HideInInspector]
    public Bounds Area;
    [SerializeField]
    bool disableScreenBlend;
    ScreenBlendWithPenetrate blend;

    [Header("相机限制区域行为控制组件")]
    [SerializeField]
    BehaviorTree active_area_bt;

    [Header("相机可视区域范围")]
    public Vector2 CameraBoundSize;

    [Header("相机可视范围中心偏移量")]
    public Vector3 CameraBoundOffset = Vector3.zero;

    /// <summary>
    /// Copy of CameraBoundSize taken at the last SetRestrictArea; the play-mode gizmos draw it.
    /// </summary>
    Vector2 live_camera_bound_size;
    /// <summary>
    /// Camera half-height and half-width in world units, refreshed by SetRestrictArea and by
    /// OnDrawGizmos in edit mode.
    /// </summary>
    float vertExtent;
    float horzExtent;

    [Header("场景调试虚拟摄像机参数")]
    [SerializeField]
    float CameraOrthographicSize = 3f;
    [SerializeField]
    Vector2 ResolutionRatio = new Vector2(16, 9);

    [Header("是否启用区域参数变换补间")]
    [SerializeField]
    bool DampAdjustment;

    [Header("是否开启实时调试模式")]
    [SerializeField]
    bool RealtimeAdjustment = true;
    /// <summary>
    /// Fraction-per-second factor for the damped shrink of Area; at 1, each frame closes about
    /// deltaTime of the remaining gap.
    /// </summary>
    float damp_speed = 1;

    public CameraAreaRestriction(Vector3 camera_bound_offset, Vector3 camera_bound_size)
    {
        CameraBoundOffset = camera_bound_offset;
        CameraBoundSize = camera_bound_size;
    }


    public CameraAreaRestriction()
    {
    }


    GameObject player;
    CameraFollower follower;
    Camera main_camera;
    Transform t_mainCamera;
    Transform target;


    [Mivador.OnMessage("UI_CHANGE_SCREEN_RESOLUTION")]
    void InitializeRestrictArea(object w = null, object l = null)
    {
        SetRestrictArea(false);
    }


    public void SetRestrictArea(bool is_damp_setting)
    {
        Area.center = CameraBoundOffset;

        live_camera_bound_size = CameraBoundSize;

        //计算相机宽高
        if (!Camera.main)
        {
            //调试期间使用虚拟相机，参数可控
            vertExtent = CameraOrthographicSize;
            // With no main camera, the size and aspect come from the inspector: size 3 at 16:9
            // gives half-width 3 * 16 / 9 ≈ 5.33.
            horzExtent = vertExtent * ResolutionRatio.x / ResolutionRatio.y;
        }
        else
        {
            vertExtent = Camera.main.orthographicSize;
            horzExtent = (vertExtent) * Screen.width / Screen.height;
        }
        
        // The centre can move only as far as the view still fits inside the bound. For a 20x10
        // bound, orthographic size 3 and a 16:9 screen: (20 - 10.67, 10 - 6) = (9.33, 4).
        Vector3 sz = new Vector3(live_camera_bound_size.x - 2 * horzExtent, live_camera_bound_size.y - 2 * vertExtent, 0);

        // A bound smaller than the view would give a negative size; clamping to 0 pins that axis
        // to the centre.
        if (sz.x < 0)
        {
            sz.x = 0;
        }
        if (sz.y < 0)
        {
            sz.y = 0;
        }

        // Growth, or any undamped call, applies the new size at once. Only a shrink under damping
        // eases toward the target, so the camera is never left outside a box that is closing in.
        if (sz.magnitude > Area.size.magnitude || !is_damp_setting)
        {
            Area.size = sz;
        }
        else
        {
            Area.size = Vector3.Lerp(Area.size, sz, Time.deltaTime * damp_speed);
        }       
    }


    /// <summary>
    /// Polls once per frame until Camera.main exists, then caches it for the clamp queries.
    /// </summary>
    IEnumerator CoFindMainCamera()
    {
        while (!Camera.main)
        {
            yield return null;
        }

        t_mainCamera = Camera.main.transform;
        main_camera = Camera.main;
    }


    IEnumerator CoRestrict()
    {
        if (!t_mainCamera || !main_camera)
        {
            yield return StartCoroutine(CoFindMainCamera());
        }

        // Polls each frame for the player; the follower is looked up on the same object once it is
        // found.
        while (!target)
        {
            if (!player)
            {
                player = GameObject.FindWithTag("Player");
            }

            if (player)
            {
                target = player.transform;

                if (!follower)
                {
                    follower = player.GetComponent<CameraFollower>();
                }
            }

            yield return null;
        }

        if (follower)
        {
            follower.AddRestriction(this);
        }

        if (ResetOnEnable)
        {
            var worldBound = Area;

            // Area is local, so it is shifted to world space before clamping; z is then copied
            // from the camera so only x and y move.
            worldBound.center += transform.position;

            var target = worldBound.ClosestPoint(this.target.position);

            target.z = t_mainCamera.position.z;

            t_mainCamera.position = target;
        }

        // The blend component is disabled only while this restriction is active. OnDisable turns
        // it back on only if it was found here.
        if (disableScreenBlend)
        {
            blend = Camera.main.GetComponent<ScreenBlendWithPenetrate>();

            if (blend)
            {
                blend.enabled = false;
            }
        }
    }


    void Awake()
    {
        // Pairs with the unregister in OnDestroy, so the message handler lives exactly as long as
        // the component.
        Mivador.Share<Mivador.MessageCenter>.shared.Register("UI_CHANGE_SCREEN_RESOLUTION", new System.Action<object, object>(InitializeRestrictArea));
    }


    void OnEnable()
    {
        InitializeRestrictArea();

        StartCoroutine(CoRestrict());
    }


    void OnDisable()
    {
        if (disableScreenBlend && blend)
        {
            blend.enabled = true;
        }

        StopCoroutine(CoRestrict());

        if (follower != null)
        {
            follower.RemoveRestriction(this);
        }
    }


    void OnDestroy()
    {
        Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UI_CHANGE_SCREEN_RESOLUTION", new System.Action<object, object>(InitializeRestrictArea));
    }


    /// <summary>
    /// Clamps the current player position into the world-space Area, keeping the camera's z. This
    /// is the point the camera should sit at.
    /// </summary>
    public Vector3 GetRestrictionPosition()
    {
        if (!this.target || !t_mainCamera)
        {
            return t_mainCamera.position;
        }

        var worldBound = Area;

        worldBound.center += transform.position;

        var target = worldBound.ClosestPoint(this.target.position);

        target.z = t_mainCamera.position.z;

        return target;
    }


    /// <summary>
    /// Same clamp as above, but for an arbitrary position instead of the tracked player.
    /// </summary>
    public Vector3 GetRestrictionPosition(Vector3 target_pos)
    {
        if (!t_mainCamera)
        {
            return t_mainCamera.position;
        }

        var worldBound = Area;

        worldBound.center += transform.position;

        var target = worldBound.ClosestPoint(target_pos);

        target.z = t_mainCamera.position.z;

        return target;
    }


    void LateUpdate()
    {
        if (RealtimeAdjustment)
        {
            // Recomputes Area every frame so inspector or resolution edits show at once;
            // DampAdjustment selects the eased shrink.
            SetRestrictArea(DampAdjustment);
        }
    }


    void OnDrawGizmos()
    {
        //绘制调试相机拍摄区域
        if (active_area_bt != null)
        {
            Vector3 centerPosition = base.transform.position;
            Vector3 restrictArea;

            // The tree's shared floats "x" and "y" are doubled into a full width and height, so
            // they act as half-extents.
            float x = (float)(active_area_bt.GetVariable("x") as SharedVariable<float>).Value * 2;
            float y = (float)(active_area_bt.GetVariable("y") as SharedVariable<float>).Value * 2;

            restrictArea = new Vector3(x, y, 0);

            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(centerPosition, restrictArea);
        }

        // In edit mode the extents are recomputed here, because SetRestrictArea does not run
        // outside play.
        if (!Application.isPlaying)
        {
            //计算相机宽高
            if (!Camera.main)
            {
                //调试期间使用虚拟相机，参数可控
                vertExtent = CameraOrthographicSize;
                horzExtent = vertExtent * ResolutionRatio.x / ResolutionRatio.y;
            }
            else
            {
                vertExtent = Camera.main.orthographicSize;
                horzExtent = (vertExtent) * Screen.width / Screen.height;
            }

            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(base.transform.position + CameraBoundOffset, new Vector3(CameraBoundSize.x, CameraBoundSize.y, 0));
        }

        // Cyan is the box the camera centre may occupy, red the visible bound. In play mode both
        // use the live values from SetRestrictArea.
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.cyan;
            Vector3 sz = new Vector3(CameraBoundSize.x - 2 * horzExtent, CameraBoundSize.y - 2 * vertExtent, 0);
            if (sz.x < 0)
            {
                sz.x = 0;
            }
            if (sz.y < 0)
            {
                sz.y = 0;
            }
            Gizmos.DrawWireCube(CameraBoundOffset + base.transform.position, sz);
        }
        else
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(Area.center + base.transform.position, new Vector3(live_camera_bound_size.x, live_camera_bound_size.y, 0));
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(Area.center + base.transform.position, Area.size);
        }
    }
}
