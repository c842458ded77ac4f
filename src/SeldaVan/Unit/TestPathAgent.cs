/*
 * Test harness: a left click sends the agent to the clicked world point at z = 0, and OnGUI shows
 * whether it holds a path and has reached its target.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SeldaVan
{
    public class TestPathAgent : MonoBehaviour
    {
        private AstarPathAgent agent;

        List<Ray> list;

        void Start()
        {
            list = new List<Ray>();
            agent = GetComponent<AstarPathAgent>();
        }

        // Update is called once per frame
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Converts the mouse position to a world point and flattens it to z = 0 to match
                // the agent's 2D paths.
                var p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                p.z = 0;
                list.Clear();
                agent.SetDestination(p);
            }
        }

        void OnGUI()
        {
            GUI.color = Color.red;
            int row = 1;
            // Labels the distance between consecutive ray origins, skipping pairs closer than 0.1.
            for (int i = 0; i < list.Count - 2; i++)
            {
                float d = Vector3.Distance(list[i].origin, list[i + 1].origin);
                if (d < 0.1f)
                    continue;
                GUI.Label(new Rect(0, row++ * 30, 800, 30), string.Format("{0}: length = {1}", i, d));
            }

            GUI.Label(new Rect(0, 0, 800, 30), string.Format("path:{0} reached:{1}", agent.path != null, agent.targetReached));
        }
    }
}
