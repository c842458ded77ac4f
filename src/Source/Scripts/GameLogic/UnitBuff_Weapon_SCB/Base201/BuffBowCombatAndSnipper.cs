/*
 * Inspector data for a bow skill that boosts damage for shots within a distance band. It holds the
 * bow kind, the near and far limits, and the damage multiplier.
 */
using Mivador;
using UnityEngine;
using ProtoBuf;
using NorviLor;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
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
