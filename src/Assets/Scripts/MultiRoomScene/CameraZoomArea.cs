/*
 * Zooms the main camera on global "CameraZoomIn" messages and gives control back to the current
 * Area on "CameraZoomOut".
 */
using Mivador;
using UnityEngine;
using UnityEngine.Events;

namespace LordeTo
{
    public class CameraZoomArea : MonoBehaviour
    {
        [SerializeField]
        private float cameraSize = 2.5f;
        [SerializeField]
        private float duration = 0.3f;
        [SerializeField]
        private UnityEvent onCameraZoom;
        /// <summary>
        /// Id of the running zoom tween, kept so a new zoom can cancel it.
        /// </summary>
        private int? tweenId;
        private void Awake()
        {
            MessageCenter.shared.Register("CameraZoomIn", ZoomIn);
            MessageCenter.shared.Register("CameraZoomOut", ZoomOut);
        }

        private void OnDestroy()
        {
            MessageCenter.shared.UnRegister("CameraZoomIn", ZoomIn);
            MessageCenter.shared.UnRegister("CameraZoomOut", ZoomOut);
        }

        private void ZoomIn(object w, object l)
        {
            if(!Area.Current)
                return;
            
            // Claims the camera from the Area so its Update stops easing the size back toward its
            // own CameraSize.
            Area.Current.CustomCameraControl = true;
            if (tweenId.HasValue)
            {
                LeanTween.cancel(tweenId.Value);
            }
            // A zero duration sets the size at once; in that case onCameraZoom is not invoked.
            if (Mathf.Approximately(duration, 0))
            {
                Camera.main.orthographicSize = cameraSize;
                tweenId = null;
                return;
            }
            
            var tween = LeanTween.value(Camera.main.orthographicSize, cameraSize, duration);
            tween.setEaseInQuad();
            tween.setOnUpdate((float val) =>
            {
                Camera.main.orthographicSize = val;
            });
            tweenId = tween.id;
            
            onCameraZoom.Invoke();
        }

        private void ZoomOut(object w, object l)
        {
            // Handing control back lets Area.Update ease the size back toward its own CameraSize.
            tweenId = null;
            if (Area.Current)
                Area.Current.CustomCameraControl = false;
        }
    }
}
