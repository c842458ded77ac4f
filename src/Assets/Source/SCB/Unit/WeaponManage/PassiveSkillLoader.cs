/*
 * On Awake, registers each listed prefab's IPassiveSkill in PassiveSkillCollection under its ID.
 * Prefabs without one are skipped, and a later duplicate ID replaces the earlier one.
 */
using System.Collections.Generic;
using UnityEngine;
using NorviLor;

public class PassiveSkillLoader : MonoBehaviour
{
    public List<GameObject> PassiveSkillPrefabs = new List<GameObject>();

    private void Awake()
    {
        PassiveSkillCollection c = Mivador.Singleton<PassiveSkillCollection>.shared;
        foreach (GameObject obj in PassiveSkillPrefabs)
        {
            IPassiveSkill skill = obj.GetComponent<IPassiveSkill>();
            if (skill != null)
            {
                c.Add(skill.ID, skill);
            }
        }
    }
}
