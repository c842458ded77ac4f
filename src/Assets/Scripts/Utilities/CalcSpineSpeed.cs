/*
 * Plays the configured Spine animation once and records each foot movement as a speed (distance
 * over frame time) while it runs. After the animation completes, logs the average, minimum and
 * maximum.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class CalcSpineSpeed : MonoBehaviour
{

    public string Animation;

    public Vector2 Forward = Vector2.right;
    List<float> list = new List<float>();
    IEnumerator Start()
    {
        bool finished = false;
        var spine = GetComponent<Spine.Unity.SkeletonAnimation>();
        if (spine)
        {
            spine.state.SetAnimation(0, Animation, false).Complete += e => {
                finished = true;
            };
            foreach (var foot in spine.GetComponentsInChildren<SeldaVan.SpineFoot>())
            {
                foot.OnMoved.AddListener(OnMoved);
            }
        }
        else
        {
            finished = true;
        }

        // Checks once per frame until the Complete callback, or a missing skeleton, sets finished.
        while (!finished)
        {
            yield return new WaitForEndOfFrame();
        }
        Debug.LogFormat($"Avg = {list.Average()}, Min = {list.Min()}, Max = {list.Max()}");
    }

    void OnMoved(float distance)
    {
        // For example, a 0.02 move in a 0.016 s frame records 1.25 units per second.
        list.Add(distance / Time.deltaTime);
    }
}
