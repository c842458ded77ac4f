/*
 * Publishes scene-wide pseudo-3D settings: the tilt angle read by sprite-tilting code, and the
 * ground object that shadow casters are moved under. That object is reached through the static
 * current instance.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class SpaceArrangementRoot : MonoBehaviour
{
    public static float Sim3DDegree = -60f;
    public static float Axis_Z_ZoomoutRatio = 100f;
    public GameObject GameObjectGround;
    public static SpaceArrangementRoot current;

    void Awake()
    {
        // The last instance to wake becomes current; SpaceArrangement dereferences it when moving
        // shadow casters, so one must exist by then.
        current = this;
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
