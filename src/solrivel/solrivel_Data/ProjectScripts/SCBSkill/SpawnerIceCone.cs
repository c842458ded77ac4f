/*
 * Casts a volley of ice cones for UC. The spawner must fill UC, GuideLine and Damage before Start
 * runs. It roots the caster in a looping castloop action and attaches a foot effect. It then
 * spawns SpawnCount cones at the caster, SpawnInterval seconds apart, each aimed along the guide
 * line's assisted direction and carrying Damage. Finally it restores the caster, hides the guide
 * line and ends the foot effect.
 */
using UnityEngine;
using System.Collections;
using SeldaVan;
using NorviLor;

public class SpawnerIceCone : MonoBehaviour
{
    public GameObject PrefabCastSkillEffectFoot;

    public GameObject PrefabIceCone;
    public int SpawnCount = 1;
    public float SpawnInterval = .1f;

    [HideInInspector]
    public int Damage = 30;
    [HideInInspector]
    public UnitController UC;
    [HideInInspector]
    public Vector3 Direction;
    [HideInInspector]
    public PlayerAimGuideLine GuideLine;

    IEnumerator Start()
    {
        UC.UnitMoveSpeedScale = 0;
        UC.SustainedActionName = "castloop";
        UC.SustainedActionLoop = true;
        var dir = Direction;

        var foot = Instantiate(PrefabCastSkillEffectFoot);
        foot.transform.SetParent(UC.gameObject.transform);
        foot.transform.localPosition = Vector3.zero;

        for (int i = 0; i < SpawnCount; ++i)
        {
            try
            {
                var go = Instantiate(PrefabIceCone);
                go.transform.position = UC.gameObject.transform.position;

                //info
                var uc = go.GetComponent<SeldaVan.UnitController>();
                // Aim comes from the guide line at the moment of each spawn, so later cones follow
                // any aim changes.
                uc.UnitMovementDirection = GuideLine.AimAssistantDirection;

                if (uc.DefaultWeapon != null)
                {
                    var weapon = uc.DefaultWeapon.GetComponent<WeaponBase>();
                    if (weapon != null)
                    {
                        // Min and max are both set, so the weapon always deals exactly Damage.
                        weapon.DamageMax = Damage;
                        weapon.DamageMin = Damage;
                    }
                }
                uc.DefaultDamage = Damage;
            }
            catch (System.Exception e)
            {
            }
            // An exception in one spawn is swallowed and the loop moves on to the next cone.
            yield return new WaitForSeconds(SpawnInterval);
        }

        UC.UnitMoveSpeedScale = 1;
        GuideLine.Show(false);
        GuideLine.ShowAccum(false, 1f);
        UC.SustainedActionName = "";
        UC.SustainedActionLoop = false;

        // Destroy takes effect after the current frame, so the next line still runs.
        Destroy(gameObject);

        foot.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().SetVariableValue("End", true);
    }
}
