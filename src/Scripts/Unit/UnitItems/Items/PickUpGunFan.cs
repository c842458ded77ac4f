/*
 * Replaces the guide-line spawn with a straight flight. The prefab moves from the unit 20 units
 * along the normalized aim-assisted direction over distance/5 seconds, so 20/5 = 4 s, and is
 * destroyed one second after arriving. A zero direction gives a distance of 0, so the ease never
 * starts and the object stays where it was instantiated.
 */
using Mivador;
using UnityEngine;
using SCB;

namespace NorviLor
{
    public class PickUpGunFan : PickUpCommonItems
    {
        protected override void OnInstantiatePrefab()
        {
            GameObject go = GameObject.Instantiate(this.PrefabGameObject) as GameObject;
            SCBEase<Vector3> pos = new SCBEase<Vector3>();
            pos.StartValue = Mgr.UC.gameObject.transform.position;
            pos.TargetValue = pos.StartValue + _guideLine.AimAssistantDirection.normalized * 20f;
            float duration = Vector3.Distance(pos.StartValue, pos.TargetValue);
            pos.OnEasing += (float percent) =>
            {
                go.transform.position = Vector3.Lerp(pos.StartValue, pos.TargetValue, percent);
            };
            pos.OnFinish += () =>
            {
                go.transform.position = Vector3.Lerp(pos.StartValue, pos.TargetValue, 1);
                GameObject.Destroy(go, 1f);
            };
            if (duration > 0.1f)
            {
                pos.StartEasing(duration / 5);
            }
        }
    }
}
