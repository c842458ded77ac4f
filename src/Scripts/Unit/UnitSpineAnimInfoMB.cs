/*
 * Data for unit animations: an asset holds a key, a loop flag, a movement speed, a Wwise sound
 * event and a stun start point, and maps each orientation to a Spine animation name and scale.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

namespace SeldaVan
{
    [System.Serializable]
    public class UnitSpineAnimScriptObjectItem {
        public UnitOrientation Orientation;
        public string SpineAnimName;
        public Vector3 Scale = Vector3.one;
    }

    public class UnitSpineAnimScriptObject : ScriptableObject {
        public string Key;
        public bool Loop = false;
        //用来 确定移动方向 / 动作影响移动速度
        public float TranslateSpeed = 0.0f;
        //Anim动作 影响动作时间
        public List<UnitSpineAnimScriptObjectItem> Values = new List<UnitSpineAnimScriptObjectItem>();
        public AK.Wwise.Event Sound = new AK.Wwise.Event();
        public float StunTimePosition = -1.0f; //在动作时间百分比（stuntimeposition）的时候开始计算 （除非 -1.0f）
    }
}
