/*
 * Sets the camera size of the parent LordeTo.Room when enabled, either at once or after ZoomDelay
 * seconds, and can restore it on disable. SetCameraSize records the room's size before overwriting
 * it, and ResetCameraSize writes that value back. At most one delayed zoom is pending: scheduling
 * another stops the previous one.
 */
using System.Collections;
using UnityEngine;


public class CameraAreaZoom : MonoBehaviour
{
    [Header("激活时自动应用缩放值")]
    public bool ZoomOnEnable = true;
    [Header("关闭时自动还原缩放值")]
    public bool ResetOnDisable = true;
    [Header("缩放值（对应相机Size）")]
    public float ZoomSize = 3;
    [Header("缩放延迟，秒")]
    public float ZoomDelay;

    /// <summary>
    /// Holds the room's size as it was just before the most recent applied zoom.
    /// </summary>
    float reset_size = 3;

    LordeTo.Room room;

    IEnumerator last_zoom_coroutine;

    public void SetCameraSize(float size)
    {
        if (room == null)
        {
            room = GetComponentInParent<LordeTo.Room>();
        }

        // Without a LordeTo.Room among the parents, nothing changes and reset_size is kept.
        if (room)
        {
            reset_size = room.CameraSize;
            room.CameraSize = size;
        }
    }


    public void SetCameraSizeWithDelay(float size, float delay)
    {
        if (last_zoom_coroutine != null)
        {
            StopCoroutine(last_zoom_coroutine);
        }

        last_zoom_coroutine = Co_SetCameraSize(size, delay);

        StartCoroutine(last_zoom_coroutine);
    }


    IEnumerator Co_SetCameraSize(float size, float delay)
    {
        yield return new WaitForSeconds(delay);
        SetCameraSize(size);
    }


    /// <summary>
    /// The room is looked up only inside SetCameraSize. If no zoom has been applied yet, for
    /// example while a delayed one is still waiting, this does nothing.
    /// </summary>
    public void ResetCameraSize()
    {
        if (room)
        {
            if (last_zoom_coroutine != null)
            {
                StopCoroutine(last_zoom_coroutine);
            }
            room.CameraSize = reset_size;
        }
    }


    void OnEnable()
    {
        if (ZoomOnEnable)
        {
            // Only an exact 0 applies in the same frame; any other value goes through the
            // coroutine.
            if (ZoomDelay == 0)
            {
                SetCameraSize(ZoomSize);
            }
            else
            {
                SetCameraSizeWithDelay(ZoomSize, ZoomDelay);
            }
        }
    }

    void OnDisable()
    {
        if (ResetOnDisable)
        {
            ResetCameraSize();
        }
    }
}
