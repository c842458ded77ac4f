/*
 * Switches the edge controller between moving and still, depending on whether fog edge colliders
 * are near this object. Each LateUpdate casts eight 200-unit rays on edgeFogLayer: four along the
 * axes and four diagonals shaped by the camera's aspect. If any hit object lies within 8 units,
 * the static edgeController's currentSpeed becomes moveSpeed; otherwise it becomes 0. No rays are
 * cast until Camera.main exists, so the diagonals are always set first.
 */
using UnityEngine;

public class FogEdgeDetector : MonoBehaviour
{
    private Camera mainCam;
    private Vector2 camSize;
    private Vector2[] directions;
    private float edgeThreshold = 8f;
    /// <summary>
    /// Static, so every detector drives the same controller; while it is null the speed is left
    /// unchanged.
    /// </summary>
    public static edgeMoveController edgeController;

    public LayerMask edgeFogLayer;

    void Start()
    {
        mainCam = Camera.main;
        if (mainCam != null)
        {
            // 获取相机的视图大小
            float screenHeight = 2.0f * mainCam.orthographicSize * 0.5f;
            float screenWidth = screenHeight * mainCam.aspect;
            camSize = new Vector2(screenWidth, screenHeight);
        }

        directions = new Vector2[8];
        directions[0] = new Vector2(0, 1);
        directions[1] = new Vector2(0, -1);
        directions[2] = new Vector2(-1, 0);
        directions[3] = new Vector2(1, 0);
        if (mainCam != null)
        {
            SetDiagonals();
        }
    }

    // 斜向的射线随相机宽高比
    void SetDiagonals()
    {
        // With aspect 1.78 the up-right ray is (1.78, 1), following the shape of the camera's view
        // rather than a 45-degree line.
        directions[4] = new Vector2(-mainCam.aspect, 1);
        directions[5] = new Vector2(-mainCam.aspect, -1);
        directions[6] = new Vector2(mainCam.aspect, 1);
        directions[7] = new Vector2(mainCam.aspect, -1);
    }

    void LateUpdate()
    {
        if (mainCam == null)
        {
            mainCam = Camera.main;
            if (mainCam != null)
            {
                // 获取相机的视图大小
                float screenHeight = 2.0f * mainCam.orthographicSize * 0.5f;
                float screenWidth = screenHeight * mainCam.aspect;
                camSize = new Vector2(screenWidth, screenHeight);
                SetDiagonals();
            }
            else
            {
                return;
            }
        }

        bool isMake = false;

        for (int i = 0; i < 8; i++)
        {
            float rayLength = 200f;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, directions[i], rayLength,
                (int)edgeFogLayer);

            if (hit.collider != null)
            {
                // The distance is measured to the hit object's transform position, not to the hit
                // point.
                float distance = (hit.collider.gameObject.transform.position - transform.position).magnitude;
                if (distance <= edgeThreshold)
                {
                    Debug.Log("dir: " + i + " has edge, edge distance is: " + distance);
                    isMake = true;
                    break;
                }
                else
                {
                    isMake = false;
                }
            }
        }

        if (isMake)
        {
            if (edgeController != null)
            {
                edgeController.currentSpeed = edgeMoveController.moveSpeed;
            }
        }
        else
        {
            if (edgeController != null)
            {
                edgeController.currentSpeed = 0;
            }
        }
    }
}
