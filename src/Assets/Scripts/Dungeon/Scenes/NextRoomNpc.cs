/*
 * EnterNextRoom hides the player object if there is one and pops LayoutMgr's active room;
 * SetReturnPosition stores the exit's door in a static field shared by every instance.
 */
using ProceduralDungeon;
using Rewired;
using LordeTo;
using SCBInput;
using SCBUI;
using SeldaVan;
using SCBUtility;
using UnityEngine;

namespace ProceduralDungeon
{
  public class NextRoomNpc : MonoBehaviour
  {
    [SerializeField]
    private string NextRoomName;

    static Door ReturnPoint;

    public void SetReturnPosition(RoomExit exit)
    {
      ReturnPoint = exit.NextTrigger.Door;
    }

    public void EnterNextRoom()
    {
      if (InitTest.Player)
      {
        InitTest.Player.SetActive(false);
      }
      LayoutMgr.PopActiveRoom();
    }
  }
}
