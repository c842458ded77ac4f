/*
 * One exit point of a room in the procedural dungeon, which also carries an alternative room setup
 * (enemy group, room category, acceptable levels, locking). An exit that is not used is closed:
 * blocked and deactivated. A used exit either spawns a TunnelDoor through CreateLockDoor,
 * registered in Room.Doors, or a NextRoomTrigger through CreateNextTrigger, which reactivates this
 * object and records the opening in Room.OpenDoors. Both placements prefer DoorPosition (trigger
 * only), then Anchor, then the offset Position. Both read Room, so Room must be set before either
 * is called.
 */
using Mivador;
using ProceduralDungeon;
using SeldaVan;
using UnityEngine;

namespace LordeTo
{
    public class RoomExit : MonoBehaviour, IDoor<Room>
    {
        public Vector2 Direction;              // 重复字段，暂且假定为门防止出口的方向
        public Vector3 Offset;                 // 返回出口点位
        [Header("是否关闭 trigger，这样玩家无法通过碰撞体离开房间")] public bool DisableTrigger;

        [Header("区块对齐的定位点")] public Transform Anchor;
        [Header("定位点不用时，用障碍堵上")] public GameObject Blockade;
        [Header("从此门进入时激活的敌人方案")] public GameObject EnemyGroup;
        [Header("敌人类型")] public UnitCategory UnitType;
        [Header("此方案下房间的类型")] public RoomCategory Category;

        [Header("配置门的位置")] public Transform DoorPosition;
        [Header("配置门的朝向")] public Door.Dir DoorDirection;

        [Header("本方案可以出现的层")] public Level  AcceptableLevels;
        [Header("本方案是否锁门")] public bool LockOnEntrance = false;

        [Header("兔子洞")] public Transform RabbitHole;
        public TunnelDoor LockableDoor { get; set; }     // 可以锁住的门
        public NextRoomTrigger NextTrigger { get; set; } // 玩家可以走出去

        public Vector3 Position { get { return transform.position + Offset; } }
        public DoorConfiguration Config { get; set; }    // 进入门的布局配置
        public Room Room { get; set; }          // 所在房间
        public bool IsEntrance { get; set; }           // 是否入口

        /// <summary>
        /// Deactivating the whole object also hides it; CreateNextTrigger turns it on again.
        /// </summary>
        public void Close()
        {
            Block(true);
            if(EnemyGroup)
            {
                EnemyGroup.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        public void Block(bool on)
        {
            if(Blockade)
            {
                Blockade.SetActive(on);
            }
        }

        /// <summary>
        /// Makes this exit's enemy group the room's chosen plan; an exit without a group leaves the
        /// room's plan unchanged.
        /// </summary>
        public void EnablePlan()
        {
            if(EnemyGroup)
            {
                Room.SelectedPlan = EnemyGroup;
            }
        }

        /// <summary>
        /// Only the four axis unit vectors are recognised; any other Direction, e.g. (0, 2) or a
        /// diagonal, falls through to Right.
        /// </summary>
        public Door.Dir GetDir()
        {
            if(Direction == Vector2.up) return Door.Dir.Up;
            if(Direction == Vector2.down) return Door.Dir.Down;
            if(Direction == Vector2.left) return Door.Dir.Left;
            return Door.Dir.Right;
        }

        void OnDrawGizmos()
        {
            Gizmos.DrawRay(Position, Direction);
        }

        public bool OppositeOf(Door.Dir dir)
        {
            return GetDir() == Door.ToOpposite(dir);
        }

        /// <summary>
        /// Uses DoorV for Left/Right exits and DoorH for Up/Down. Without an Anchor, Up/Down doors
        /// are shifted right by step = 0.64 (four 0.16 tiles) from Position. When LayoutMgr.Config
        /// is null, the layout asset is loaded from Resources.
        /// </summary>
        public void CreateLockDoor()
        {
            var config = LayoutMgr.Config;
            if(config == null) config = Resources.Load<LayoutConfig>("Dungeon/RoomTest");
            var d = GetDir();
            var prefab = (d == Door.Dir.Left || d == Door.Dir.Right) ? config.DoorV : config.DoorH;
            var step = 0.16f * 4;

            Vector3 pos;
            if(Anchor)
            {
                pos = Anchor.position;
            }
            else
            {
                pos = transform.position + Offset;
                switch(d)
                {
                    case Door.Dir.Up:
                    case Door.Dir.Down:
                        pos += Vector3.right * step;
                        break;
                }
            }

            // Parented to the exit's parent, not to the exit, so deactivating the exit in Close
            // does not also hide the door.
            var lockDoor = Instantiate(prefab, transform.parent);
            lockDoor.transform.position = pos;
            lockDoor.Configure(TunnelDoor.Category.Simple);
            LockableDoor = lockDoor;
            Room.Doors.Add(lockDoor);
        }

        /// <summary>
        /// The direction comes from DoorDirection when DoorPosition is set, otherwise from the
        /// given door. posOffset moves half a step (0.64) along two axes, e.g. Left gives (-0.64,
        /// 0.64). Right reuses the left prefab mirrored by an x scale of -1.
        /// </summary>
        public NextRoomTrigger CreateNextTrigger(Door door)
        {
            Vector3 scale = Vector3.one;
            Vector3 posOffset = Vector3.zero;
            var config = LayoutMgr.Config;
            var step = 0.16f * 8;
            var prefab = config.Exit;
            var dir = (DoorPosition) ? DoorDirection : door.Direction;
            switch(dir)
            {
                case Door.Dir.Left:
                    prefab = config.ExitLeft;
                    posOffset = (Vector3.up + Vector3.left) * step * 0.5f;
                    break;
                case Door.Dir.Right:
                    scale = new Vector3(-1f, 1f, 1f);
                    prefab = config.ExitLeft;                                   
                    posOffset = (Vector3.up + Vector3.right) * step * 0.5f;
                    break;
                case Door.Dir.Up:
                    prefab = config.ExitUp;                            
                    posOffset = (Vector3.right + Vector3.up) * step * 0.5f;
                    break;
                case Door.Dir.Down:
                    prefab = config.ExitDown;                           
                    posOffset = (Vector3.right + Vector3.down) * step * 0.5f;
                    break;
            }

            var exit = Instantiate(prefab);
            exit.Room = Room;
            exit.Door = door;
            exit.Direction = dir;
            NextTrigger = exit;
            // A disabled collider means the player cannot leave the room by walking into the
            // trigger.
            if (DisableTrigger)
            {
                var c = exit.GetComponent<Collider2D>();
                if (c) c.enabled = false;
            }

            // Undoes Close: the exit object becomes active and the blockade is removed.
            gameObject.SetActive(true);
            Block(false);

            exit.transform.SetParent(transform.parent);
            exit.transform.localScale = scale;
            if(DoorPosition)
            {
                exit.transform.position = DoorPosition.position;
                gameObject.SetActive(true);
            }
            else if(Anchor)
            {
                exit.transform.position = Anchor.position;
            }
            else
            {
                // Snaps Position to the 1.28 grid and then adds the half-step offset chosen above;
                // posOffset is used only on this branch.
                exit.transform.position = SnapToGrid.Snap(Position, step) + posOffset;
            }

            // add to open doors
            Room.OpenDoors.Add(new Ray(exit.transform.position, Direction));
            return exit;
        }
    }
}
