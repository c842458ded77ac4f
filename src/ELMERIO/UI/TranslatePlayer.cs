/*
 * A component whose per-frame Update is empty, so it has no effect.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class TranslatePlayer : MonoBehaviour
{
    void Update()
    {

    }
}
