/*
 * Moves one of several player objects by arrow keys or a one-finger drag, but only on the client
 * whose index matches the digit at the end of the object's name. Each new target is sent as a sync
 * action, and remote "move" events set the target directly. FixedUpdate eases the object toward
 * whichever target is current.
 */
using System.Collections;
using UnityEngine;

public class Multiplay : MonoBehaviour
{
    #region 常量和属性

    private const float DELTA = 0.5f;           //移动最小差值
    private int playerIndex = -1;               //当前客户端对应的角色索引
    private float lastMove = 0.0f;              //上一次移动的时间点
    private float moveSpeed = 10.0f;            //当前移动速度
    private Vector3 targetPosition;             //目的机地

    #endregion

    #region 独立函数

    void Start()
    {
        // Example: "Player3" gives index 3, and a name that does not end in a digit makes
        // int.Parse throw.
        string last = name.Substring(name.Length - 1);      //获取末尾数字作为角色索引
        playerIndex = int.Parse(last);
        targetPosition = transform.position;
    }
    void Update()
    {
        // Moves are skipped when the mode is 0, when not connected, or when this object belongs to
        // another client.
        if (Nanolink.NanoClient.getInt("mode", -1) == 0)
        {
            return;
        }

        if (Nanolink.NanoClient.getString("status") != "connected")
        {
            return;
        }

        if (playerIndex != Nanolink.NanoClient.getInt("client-index", -1))       // 并非当前角色，没权限操作
            return;

        doMove();
    }

    /// <summary>
    /// Inside FixedUpdate Time.deltaTime is the fixed step; at 0.02 the fraction is 0.2, so each
    /// step covers a fifth of the remaining distance.
    /// </summary>
    void FixedUpdate()
    {
        //使用插值方式移动
        transform.position = Vector3.LerpUnclamped(
            transform.position, targetPosition, Time.deltaTime * moveSpeed
        );
    }

    /// <summary>
    /// 实际移动操作，实现一个简化的摇杆
    /// </summary>
    void doMove()
    {
        bool act = false;       //是否执行移动动作
        float stickX = 0;
        float stickY = 0;

        //上下左右箭头方式
        if (Input.GetKey(KeyCode.UpArrow))
        {
            stickY = DELTA;
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            stickX = DELTA;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            stickY = -DELTA;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            stickX = -DELTA;
        }

        // One key counts per frame, checked in the order up, right, down, left, and the target
        // becomes the current position plus that half-unit step.
        if ((stickX != 0) || (stickY != 0))
        {
            targetPosition = transform.position + new Vector3(stickX, stickY);
            act = true;
        }

        //移动设备上，使用触摸移动
        if (Input.touchCount == 1)
        {
            var touch = Input.touches[0];
            if (touch.phase == TouchPhase.Moved)
            {
                Vector3 to = Camera.main.ScreenToWorldPoint(new Vector3(
                                                    touch.position.x,
                                                    touch.position.y));
                float secDelta = Time.realtimeSinceStartup - lastMove;
                float deltaX = Mathf.Abs(to.x - targetPosition.x);
                float deltaY = Mathf.Abs(to.y - targetPosition.y);
                // && binds tighter than ||, so a move needs a jump of 0.25 or more after 0.05 s,
                // or over 0.1 after over 0.1 s. A drag of 0.15 units is ignored after 0.08 s and
                // accepted after 0.12 s, and it overrides an arrow target set this frame.
                if (((deltaX >= 0.25f) || (deltaY >= 0.25f)) && (secDelta >= 0.05f) || ((deltaX > 0.1f || deltaY > 0.1) && (secDelta > 0.1f)))
                {
                    targetPosition = new Vector3(to.x, to.y, transform.position.z);
                    act = true;
                }
            }
        }

        if (act)
        {
            // The time since this stamp gates the next touch move.
            lastMove = Time.realtimeSinceStartup;
            moveEvent();
        }
    }

    #endregion

    #region 消息函数

    /// <summary>
    /// 移动处理函数
    /// </summary>
    public void moveEvent()
    {
        GameAction_0001_PlayerActionSync action = new GameAction_0001_PlayerActionSync();
        action.pos.x = targetPosition.x;
        action.pos.y = targetPosition.y;
        action.pos.z = targetPosition.z;
        action.Send();
    }

    /// <summary>
    /// 当场景收到比赛同步事件时处理。 
    /// </summary>
    /// <param name="values"></param>
    public void onEvent(Hashtable values)
    {
        string eventName = (string)values["name"];

        switch (eventName)
        {
            #region 角色变化事件

            case "move":                    //移动
                // Remote moves replace the target without sending anything back.
                targetPosition = (Vector3)values["target"];
                break;

            #endregion

            default:
                {
                    Debug.Log("未支持的 Player::onEvent 事件: " + eventName);
                }
                break;
        }
    }

    #endregion
}
