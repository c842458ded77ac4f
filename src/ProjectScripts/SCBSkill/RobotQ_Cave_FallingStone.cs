/*
 * Pushes the player unit that stays in this trigger toward PushPosition and makes its body
 * kinematic. Any unit with a StoneHit that enters gets zero HP and has its stone broken. The push
 * only runs when a parent SkeletonAnimation was found at Start, and it stops for good once
 * RobotQ_Cave_FallingStone_centerPart clears _PushPlayer.
 */
using UnityEngine;
using SeldaVan;

/// <summary>
/// 推动角色^^^
/// </summary>
public class RobotQ_Cave_FallingStone : MonoBehaviour
{
    public GameObject PushPosition;//直接放在山腰，山体CircleCollider2D置为false，中间不能跳过去
    public float PushSpeed = 2;
    [HideInInspector]
    public bool _PushPlayer = true;//进入石头山腰，置为false

    GameObject parent;
    void Start()
    {
        // If no parent has a SkeletonAnimation, the access throws and is swallowed, so parent
        // stays null and OnTriggerStay2D never pushes.
        try
        {
            parent = GetComponentInParent<Spine.Unity.SkeletonAnimation>().gameObject;
        }
        catch (System.Exception e)
        {

        }
    }
    void OnTriggerEnter2D(Collider2D collision)
    {
        var uc = collision.GetComponentInParent<SeldaVan.UnitController>();
        var hit = collision.GetComponentInParent<SeldaVan.StoneHit>();
        if (hit != null && uc != null)
        {
            uc.CurrentHP = 0;
            hit.TryToBreakStone(gameObject);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {

    }
    void OnTriggerStay2D(Collider2D collision)
    {
        if(!_PushPlayer)return;//不推XIA了

        var uc = collision.GetComponentInParent<UnitController>();
        if (uc != null && uc.gameObject.tag == "Player" && parent != null)
        {
            try
            {
                var a1 = uc.gameObject.transform.position;
                var a2 = PushPosition.transform.position;
                // Z is zeroed so that dis is the distance in the 2D plane only.
                a1.z = a2.z = 0;
                float dis = (a1 - a2).magnitude;
                // The lerp fraction is scaled by 1/dis, so the unit moves about PushSpeed units
                // per second. With dis 4, speed 2 and a frame of 0.02 s, t is 0.01 and the step is
                // 0.04. Lerp clamps t, so at very short distances the unit snaps onto the target.
                uc.gameObject.transform.position = Vector3.Lerp(uc.gameObject.transform.position, PushPosition.transform.position, Time.deltaTime * PushSpeed / dis);
                uc.Body.isKinematic = true;
            }
            catch (System.Exception e)
            {

            }
        }
    }
}
