/*
 * ConfigureChest either marks every serialized object under a room as empty, or gives any Chest
 * whose key starts with "Golden" (case-insensitive) the key from Chest.FormatKey(true).
 */
using System;
using LordeTo;
using UnityEngine;

namespace ProceduralDungeon
{
  public class LayoutRoomMapper
  {
    public static void ConfigureChest(GameObject room, bool empty)
    {
      // Passing true includes inactive children.
      var serialized = room.GetComponentsInChildren<ISerializedObject>(true);
      foreach (var item in serialized)
      {
        if (empty)
        {
          item.SetAsEmpty();
        }
        else
        {
          var c = item as Chest;
          if (c != null && c.ChestKey.StartsWith("Golden", StringComparison.OrdinalIgnoreCase))
          {
            c.ChestKey = Chest.FormatKey(true);
          }
        }
      }
    }
  }
}
