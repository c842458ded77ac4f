/*
 * Builds an energy bar of prefab cells for the local player. Start waits for the network
 * connection and for the client's unit to carry a UnitController, then hands off to work. work
 * creates one cell per EnergyCountPerGrid of maximum energy and adds cells if the maximum grows.
 * Every frame it fills the cells up to the current energy, and the partly filled cell shows the
 * remainder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mivador;
using SeldaVan;
using UnitSpawn;

public class PlayerEnergyUITest : MonoBehaviour
{
    public GameObject PrefabEnergyUI;
    public int EnergyCountPerGrid = 10;
    List<Image> ListRollCount = new List<Image>();
    UnitController _uc;
    IEnumerator Start()
    {
        GameNetWorkMgr gnw = Singleton<GameNetWorkMgr>.shared;
        while (!gnw.IsConnected)
            yield return null;

        while (true)
        {
            GameObject unit = Singleton<UnitMgr>.shared.GetUnit(gnw.ClientIndex);
            if (unit != null)
                _uc = unit.GetComponent<UnitController>();

            if (_uc != null)
                break;

            yield return null;
        }

        StartCoroutine(work());
    }

    IEnumerator work()
    {
        // Integer division drops leftover energy: a maximum of 35 with 10 per grid gives 3 cells.
        var count = _uc.MaxEnergyCount / EnergyCountPerGrid;
        for (int i = 0; i < count; i++)
        {
            var ui = Instantiate(PrefabEnergyUI);
            ui.transform.SetParent(this.transform);
            ui.transform.localScale = Vector3.one;
            ListRollCount.Add(ui.transform.GetChild(0).GetComponent<Image>());
        }

        while (true)
        {
            var count2 = _uc.MaxEnergyCount / EnergyCountPerGrid;
            // At most one cell is added per frame.
            if (ListRollCount.Count < count2)
            {
                var ui = Instantiate(PrefabEnergyUI);
                ui.transform.SetParent(this.transform);
                ui.transform.localScale = Vector3.one;
                ListRollCount.Add(ui.transform.GetChild(0).GetComponent<Image>());
            }

            yield return null;
            var curCount = _uc.CurEnergyCount / EnergyCountPerGrid;

            for (int i = 0; i < ListRollCount.Count; i++)
            {
                // Cells up to and including curCount stay visible, and those below it are full.
                // For example, 23 energy at 10 per grid gives curCount 2: cells 0 and 1 are full,
                // cell 2 is shown, and later cells are hidden.
                ListRollCount[i].gameObject.SetActive(i <= curCount);
                ListRollCount[i].fillAmount = i < curCount ? 1 : 0;
            }

            // The guard keeps full energy from indexing past the last cell. In the example above,
            // cell 2 fills to (23 - 20) / 10 = 0.3.
            if (curCount < ListRollCount.Count)
            {
                ListRollCount[curCount].fillAmount = (_uc.CurEnergyCount - curCount * EnergyCountPerGrid) * 1f / EnergyCountPerGrid;
            }
        }
    }
}
