using Mivador;
using Mivador.EditorUI;
using Mivador.MathUtils;
using UnityEngine;
using HTFrameWork;
using Pathfinding.Serialization.JsonFx;
using ProtoBuf;
using NorviLor;
using drawLine;
using Cinemachine.Utility;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Mivador.Collider;
using System;
using System.Diagnostics;
using Object = UnityEngine.Object;
using Mivador;
using UnityEngine;

namespace SeldaVan {
[AddComponentMenu("武器技能/近或远距离射击造成1.5倍伤害")]
public class BuffBowCombatAndSnipper : BuffDataMonobehaviour {
    #region
    public Type BowType;
    public enum Type {
        Combat,
        Sniper
    }
    [Header("距离 >= Near 并且 距离 <= Far 射击造成1.5倍伤害")]
    public float Near = 4f;
    public float Far = 200f;
    [Header("伤害倍数， 小数表示")]
    public float DamagePercent = 1.5f;
    #endregion
}

}
