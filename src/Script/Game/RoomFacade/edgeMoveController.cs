/*
 * Moves a fog edge object against the camera's motion inside a small box around the room center.
 * initData sets the room center and a box of moveOffsetValue on each side. Each LateUpdate moves
 * the object by 0.3 of the camera's movement in the opposite direction, keeping the move only if
 * it stays inside that box. SetBoundary records active areas inset from the room's edge extremes,
 * and mapEdgeFog snaps the object to the box's sides when the player is near them.
 */
using UnityEngine;

public class edgeMoveController : MonoBehaviour
{
    private Camera cam;
    private Vector2 camSize;
    private Vector3 preCamPos;
    /// <summary>
    /// False until the first LateUpdate with a camera, which only records the camera position so
    /// the first real step has a baseline; ResetFog clears it again.
    /// </summary>
    public bool enableMove = false;

    private float moveOffsetScale = 0.1f;
    public static float moveOffsetValue = 0.3f;

    private boundary moveOffset;
    private boundary moveBoundary;
    private boundary viewBoundary;

    //上下左右四个区域需要留出可视区域，
    //否者在该区域左右时会导致上下的被遮挡的区域不会加载，因为摄像机处于上下边界时y轴会跟着玩家移动
    private boundary upDownActiveArea;
    private boundary leftRightActiveArea;

    private struct boundary
    {
        public float up;
        public float down;

        public float left;
        public float right;
    };

    public static float moveSpeed = 2f; //战斗场景
    private Vector2 roomCenter;

    public float currentSpeed = 0f;

    public Vector3 originPos;

    private float upDownActiveOffset = 0.9f;
    private float leftRightActiveOffset = 0.9f;

    void Start()
    {
        cam = Camera.main;
        if (cam != null)
        {
            // 获取相机的视图大小
            float screenHeight = 2.0f * cam.orthographicSize;
            float screenWidth = screenHeight * cam.aspect;
            camSize = new Vector2(screenWidth * 0.5f, screenHeight * 0.5f);
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (cam == null)
        {
            cam = Camera.main;
            if (cam != null)
            {
                // 获取相机的视图大小
                float screenHeight = 2.0f * cam.orthographicSize;
                float screenWidth = screenHeight * cam.aspect;
                camSize = new Vector2(screenWidth * 0.5f, screenHeight * 0.5f);
            }
            else
            {
                return;
            }
        }

        if (enableMove)
        {
            Vector3 currentPos = transform.position;
            Vector3 camPos = cam.transform.position;
            Vector3 diff = camPos - preCamPos;

            // Example: the camera moves 1 unit right, so the object moves 0.3 left.
            Vector3 newPos = currentPos - diff * 0.3f; //控制运动速度
            newPos.z = transform.position.z;
            preCamPos = camPos;
            Vector3 updatePos = newPos;
            // A step leaving the box is dropped, not clamped, and preCamPos has already advanced,
            // so that camera movement is lost. The bounds are strict, so with center 0 and offset
            // 0.3 a step to x -0.3 is rejected.
            if (inMoveBoundary(updatePos))
            {
                transform.position = updatePos;
            }
        }
        else
        {
            preCamPos = cam.transform.position;
            enableMove = true;
        }
    }

    /// <summary>
    /// Sets each lock to true only when the camera's view, using camSize as half extents, lies
    /// entirely inside that axis's active area.
    /// </summary>
    void checkAxisLock(ref bool lockX, ref bool lockY, Vector3 camPos)
    {
        if (camPos.x + camSize.x > leftRightActiveArea.right || camPos.x - camSize.x < leftRightActiveArea.left)
        {
            lockX = false;
        }
        else
        {
            lockX = true;
        }

        if (camPos.y + camSize.y > upDownActiveArea.up || camPos.y - camSize.y < upDownActiveArea.down)
        {
            lockY = false;
        }
        else
        {
            lockY = true;
        }
    }

    /// <summary>
    /// 更新黑色边界，玩家靠近边界时会把移动摄像机的边界设为壁边
    /// </summary>
    /// <param name="playerPos"></param>
    public void mapEdgeFog(Vector3 playerPos)
    {
        if (cam == null)
        {
            cam = Camera.main;
            if (cam != null)
            {
                // 获取相机的视图大小
                float screenHeight = 2.0f * cam.orthographicSize;
                float screenWidth = screenHeight * cam.aspect;
                camSize = new Vector2(screenWidth, screenHeight);
            }
            else
            {
                return;
            }
        }

        // Starts from the room center on each call. An axis moves to a box side only when the
        // player's view crosses one active-area bound but not the other. Near the top it goes to
        // the box's bottom, near the right to its left.
        transform.position = new Vector3(roomCenter.x, roomCenter.y, transform.position.z);
        if (playerPos.y + camSize.y > upDownActiveArea.up && playerPos.y - camSize.y > upDownActiveArea.down)
        {
            transform.position = new Vector3(transform.position.x, moveBoundary.down, transform.position.z);
            Debug.Log("at max up area");
        }
        else if (playerPos.y + camSize.y < upDownActiveArea.up && playerPos.y - camSize.y < upDownActiveArea.down)
        {
            transform.position = new Vector3(transform.position.x, moveBoundary.up, transform.position.z);
            Debug.Log("at max down area");
        }

        if (playerPos.x + camSize.x > leftRightActiveArea.right && playerPos.x - camSize.x > leftRightActiveArea.left)
        {
            transform.position = new Vector3(moveBoundary.left, transform.position.y, transform.position.z);
            Debug.Log("at max right area");
        }
        else if (playerPos.x + camSize.x < leftRightActiveArea.right &&
                 playerPos.x - camSize.x < leftRightActiveArea.left)
        {
            transform.position = new Vector3(moveBoundary.right, transform.position.y, transform.position.z);
            Debug.Log("at max left area");
        }
    }

    public void ResetFog()
    {
        // Assigning the Vector2 center also sets z to 0; clearing enableMove makes the next
        // LateUpdate re-read the camera position instead of moving.
        transform.position = roomCenter;
        enableMove = false;
    }

    /// <summary>
    /// Example: edge extremes left -10 and right 10 give an active area from -9.1 to 9.1; up and
    /// down are inset by 0.9 the same way.
    /// </summary>
    public void SetBoundary(float up, float down, float left, float right)
    {
        // +-0.9自动留出0.9个屏幕的空间，加上黑边外围空间的1，留出自动移动的空间
        leftRightActiveArea.left = left + leftRightActiveOffset;
        leftRightActiveArea.right = right - leftRightActiveOffset;

        upDownActiveArea.up = up - upDownActiveOffset;
        upDownActiveArea.down = down + upDownActiveOffset;
        
    }


    private bool inMoveBoundary(Vector3 pos)
    {
        return pos.y < moveBoundary.up && pos.y > moveBoundary.down && pos.x > moveBoundary.left &&
               pos.x < moveBoundary.right;
    }

    /// <summary>
    /// Depends on roomCenter, so it gives the intended box only after initData.
    /// </summary>
    public void ChangeMoveOffsetValue(float newOffset)
    {
        moveOffset.up = newOffset;
        moveOffset.down = newOffset;
        moveOffset.left = newOffset;
        moveOffset.right = newOffset;

        moveBoundary.up = roomCenter.y + moveOffset.up;
        moveBoundary.down = roomCenter.y - moveOffset.down;
        moveBoundary.left = roomCenter.x - moveOffset.left;
        moveBoundary.right = roomCenter.x + moveOffset.right;
    }

    /// <summary>
    /// Also sets the static moveSpeed, shared by every controller and read by FogEdgeDetector.
    /// </summary>
    public void initData(Vector2 roomCenter, Vector2 roomSize, float speed)
    {
        this.roomCenter = roomCenter;

        moveOffset.up = moveOffsetValue;
        moveOffset.down = moveOffsetValue;
        moveOffset.left = moveOffsetValue;
        moveOffset.right = moveOffsetValue;

        moveBoundary.up = roomCenter.y + moveOffset.up;
        moveBoundary.down = roomCenter.y - moveOffset.down;
        moveBoundary.left = roomCenter.x - moveOffset.left;
        moveBoundary.right = roomCenter.x + moveOffset.right;

        moveSpeed = speed;
        currentSpeed = speed;
    }
}
