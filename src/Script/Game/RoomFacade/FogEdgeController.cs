/*
 * Keeps a reference to the edgeMoveController on fogEdgeObj and lets other code reset it. Start
 * caches the main camera's full view size and eight ray directions. LateUpdate fetches the camera
 * if Start found none and refreshes edgeController from fogEdgeObj each frame.
 */
using UnityEngine;

public class FogEdgeController : MonoBehaviour
{
    public GameObject fogEdgeObj;

    private Camera mainCam;
    private Vector2 camSize;
    private Vector2[] directions;
    private float edgeThreshold = 5.8f;
    private float camSizeExpand = 1.1f;
    public edgeMoveController edgeController;
    public LayerMask edgeFogLayer;

    void Start()
    {
        mainCam = Camera.main;
        if (mainCam != null)
        {
            // 获取相机的视图大小
            float screenHeight = 2.0f * mainCam.orthographicSize;
            float screenWidth = screenHeight * mainCam.aspect;
            camSize = new Vector2(screenWidth, screenHeight);

            directions = new Vector2[8];
            directions[0] = new Vector2(0, 1);
            directions[1] = new Vector2(0, -1);
            directions[2] = new Vector2(-1, 0);
            directions[3] = new Vector2(1, 0);
            directions[4] = new Vector2(-mainCam.aspect, 1);
            directions[5] = new Vector2(-mainCam.aspect, -1);
            directions[6] = new Vector2(mainCam.aspect, 1);
            directions[7] = new Vector2(mainCam.aspect, -1);
        }
    }

    void LateUpdate()
    {
        // Camera.main may be absent at Start; each frame retries and returns early until it is
        // found.
        if (mainCam == null)
        {
            mainCam = Camera.main;
            if (mainCam != null)
            {
                // 获取相机的视图大小
                float screenHeight = 2.0f * mainCam.orthographicSize;
                float screenWidth = screenHeight * mainCam.aspect;
                camSize = new Vector2(screenWidth, screenHeight);
            }
            else
            {
                return;
            }
        }

        if (fogEdgeObj != null)
        {
            edgeController = fogEdgeObj.GetComponent<edgeMoveController>();
        }
    }


    /// <summary>
    /// 重置黑压块会自动组装成可以移动的正方形，还原到未走时的样子
    /// </summary>
    public void resetFog()
    {
        // Does nothing when fogEdgeObj is unset or lacks an edgeMoveController; otherwise the
        // controller returns to the room center and sets a new baseline on its next LateUpdate.
        if (fogEdgeObj != null)
        {
            edgeMoveController edCtl = fogEdgeObj.GetComponent<edgeMoveController>();
            if (edCtl != null)
            {
                edCtl.ResetFog();
            }
        }
    }
}
