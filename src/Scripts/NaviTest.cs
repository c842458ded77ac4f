/*
 * Once a second, recomputes a path from From to To over the current tile map data and draws the
 * node targets as a LineRenderer polyline.
 */
using System.Collections;
using UnityEngine;
using Mivador;

public class NaviTest : MonoBehaviour
{
    public GameObject From;
    public GameObject To;

    LineRenderer _lr;
    // Start is called before the first frame update
    void Start()
    {
        _lr = GetComponent<LineRenderer>();
        StartCoroutine(Navi());
    }

    IEnumerator Navi()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            var unitNodes = UnitNavigation.Navigate(From.transform.position, To.transform.position, CurrentBaseT<TileMapMgr>.current.Data);
            // An empty path sets zero points, which clears the line.
            _lr.positionCount = unitNodes.Count;
            if (unitNodes.Count > 0)
            {
                int index = 0;
                // The lambda captures index, so each node's Target fills the next point slot.
                unitNodes.ForEach((UnitNavigationNode e) => _lr.SetPosition(index++, e.Target));
            }
        }
    }
}
