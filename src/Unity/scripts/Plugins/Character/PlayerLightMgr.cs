/*
 * Tracks and switches the player's light. isLightOpen follows each open or close call even when no
 * light object is assigned.
 */
using UnityEngine;

// 玩家身上的灯光, 由房间在进入/离开时开关
public class PlayerLightMgr : MonoBehaviour {
  [SerializeField] GameObject lightObject;

  public bool isLightOpen { get; private set; }

  public void OpenLight() {
    SetLight(true);
  }

  public void CloseLight() {
    SetLight(false);
  }

  void SetLight(bool open) {
    isLightOpen = open;
    if (lightObject) lightObject.SetActive(open);
  }
}
