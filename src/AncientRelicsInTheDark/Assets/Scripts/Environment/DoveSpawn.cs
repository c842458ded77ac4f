/*
 * Spawns a random number of tossed items from Prefab at this position. It copies its motion
 * settings onto each DoveInChest and can also attach an object generated from CustomKey and an
 * auto-destroy timer. All of this runs once in Start, after which the component removes itself.
 */
using UnityEngine;

public class DoveSpawn : MonoBehaviour
{
    public Vector2 RandomSize = new Vector2(0.5f, 1.1f);
    public Vector2 SpeedHorizontal = new Vector2(2f, 6f);
    public Vector2 SpeedVertical = new Vector2(3f, 5f);
    public float VerticalRatio = 0.5f;
    public Vector2 RandomTorque = new Vector2(0f, 1f);
    public GameObject Prefab;
    public Vector2Int Count;
    public string CustomKey;
    [Header("Destroy the fragments ?")]
    public float AutoDestroyAfterSeconds;
    public float ExtraRandomDestroySeconds;
    [Header("Destroy StoneFragmentSpawn gameobject ?")]
    public bool AutoDestroySelfGameObject;

    void Start()
    {
        // The integer Random.Range excludes Count.y, so Count (2,5) gives 2, 3 or 4 items.
        var cnt = UnityEngine.Random.Range(Count.x, Count.y);
        if (cnt <= 0)
        {
            // When no items spawn, this returns before the self-removal below.
            return;
        }
        for (int i = 0; i < cnt; i++)
        {
            var go = UnityEngine.Object.Instantiate(Prefab);
            // The prefab must contain a DoveInChest. Its Start hasn't run yet, so the values
            // copied below take effect at launch.
            DoveInChest doveInChest = go.GetComponentInChildren<DoveInChest>();
            if (!string.IsNullOrEmpty(CustomKey))
            {
                var dove = Mivador.Singleton<SeldaVan.WeaponDataProviderMgr>.shared.GenerateGameObject(CustomKey, null);
                if (dove)
                {
                    dove.SetActive(false);
                    // The inactive object is parked under the SkeletonAnimation child, which is
                    // searched including inactive objects; DoveInChest activates it when the toss
                    // ends.
                    Spine.Unity.SkeletonAnimation anim = go.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true);
                    dove.transform.SetParent(anim.transform);
                    dove.transform.localPosition = new Vector3(0, 0, -5);
                    doveInChest.Dove = dove;
                }
            }

            doveInChest.SpeedHorizontal = SpeedHorizontal;
            doveInChest.SpeedVertical = SpeedVertical;
            doveInChest.VerticalRatio = VerticalRatio;
            doveInChest.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(0f, 0.3f), UnityEngine.Random.Range(0f, 0.3f), 0);
            doveInChest.RandomSize = RandomSize;
            doveInChest.RandomTorque = RandomTorque;
            if (AutoDestroyAfterSeconds > 0.01f)
            {
                var wasActive = go.activeSelf;
                // GameObjectAutoDestroy schedules itself in OnEnable, so the object is deactivated
                // while the component is added and its delay set, then restored. Otherwise the
                // timer would start with the default one-second delay.
                go.SetActive(false);
                var ad = go.AddComponent<GameObjectAutoDestroy>();
                // The extra time is made positive: 3 and -2 give a delay between 3 and 5 seconds.
                ad.Sceonds = AutoDestroyAfterSeconds + UnityEngine.Random.Range(0f, Mathf.Abs(ExtraRandomDestroySeconds));
                go.SetActive(wasActive);
            }
        }

        // Either way this component goes, so its Start never runs again.
        if (AutoDestroySelfGameObject)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

}
