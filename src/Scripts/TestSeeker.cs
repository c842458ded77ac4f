/*
 * On each left click, asks the attached Seeker for a path from the world origin to the clicked
 * point converted to world space.
 */
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Seeker))]
public class TestSeeker : MonoBehaviour
{
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            var pos = Input.mousePosition;
            var wPos = Camera.main.ScreenToWorldPoint(pos);
            GetComponent<Seeker>().StartPath(Vector3.zero, wPos);
        }
    }
}
