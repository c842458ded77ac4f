/*
 * Spawns a burst of fire blobs at this position, thrown on behalf of the local player's unit, then
 * removes itself. Start finds the player and launches one blob per frame. Each blob is aimed away
 * from the player with a random spread and set to ignore collisions with Creator's colliders.
 * Start then waits a second and destroys this object; without a player, it destroys the object at
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorviLor;
using SeldaVan;

public class FireBlobSpawn : MonoBehaviour
{
    public GameObject Creator { get; set; }
    [SerializeField]
    private int min = 3;

    [SerializeField]
    private int max = 4;
    [SerializeField]
    private FireBlob fireBlob;

    IEnumerator Start()
    {
        var player = Mivador.Singleton<UnitSpawn.UnitMgr>.shared.GetUnit(Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex);
        if (player != null)
        {
            // Creator must be set before Start runs whenever a player exists.
            Collider2D[] list = Creator.GetComponentsInChildren<Collider2D>();
            // max + 1 is used because the integer Random.Range excludes its upper bound, so 3 and
            // 4 give 3 or 4 blobs.
            int count = UnityEngine.Random.Range(min, max + 1);
            for (int i = 0; i < count; i++)
            {
                FireBlob fb = GameObject.Instantiate(fireBlob);
                fb.transform.position = this.transform.position;
                IThrowItem thr = fb as IThrowItem;
                thr.Thrower = player.GetComponent<UnitController>();
                // The integer range gives a spread of -45 to 44 degrees about z.
                Quaternion rota = Quaternion.AngleAxis(UnityEngine.Random.Range(-45, 45), Vector3.forward);
                // The direction runs from the player through this spawner, rotated by the spread.
                thr.ThrowItemDirection = rota * (this.transform.position - player.transform.position);
                fb.UC = thr.Thrower;
                fb.UnitDirection = thr.ThrowItemDirection;
                //ignore collider
                Collider2D[] col2ds = fb.GetComponentsInChildren<Collider2D>();
                foreach (var item in list)
                {
                    foreach (var o2d in col2ds)
                    {
                        Physics2D.IgnoreCollision(item, o2d);
                    }
                }
                yield return null;
            }
            yield return new WaitForSeconds(1);
        }
        Destroy(this.gameObject);
    }
}
