/*
 * Waits frame by frame until unit 0 exists, then gives it a fresh instance of each listed skill
 * prefab through its passive skill manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnitSpawn;
using SeldaVan;
using NorviLor;

public class PassiveSkillTester : MonoBehaviour
{
    public List<GameObject> PassiveSkillPrefabs = new List<GameObject>();
    IEnumerator Start()
    {
        while (UnitMgr.shared.GetUnit(0) == null)
        {
            yield return null;
        }
        UnitController controller = UnitMgr.shared.GetUnit(0).GetComponent<UnitController>();

        foreach (GameObject obj in PassiveSkillPrefabs)
        {
            // An instance without an IPassiveSkill stays in the scene without being added.
            IPassiveSkill skill = Instantiate(obj).GetComponent<IPassiveSkill>();
            if (skill != null)
            {
                controller.ThePassiveSkillMgr.Add(skill);
            }
        }
    }
}
