/*
 * Spawns a random number of fragment prefabs once at start, under the current area if there is
 * one. It copies its launch settings into each StoneFragment, optionally attaches a custom effect
 * object to the fragment's skeleton, and schedules every fragment for destruction. Afterwards it
 * removes either its whole object or only itself.
 */
using Mivador;
using UnityEngine;

public class StoneFragmentSpawn : MonoBehaviour
{
    public GameObject Prefab;

    public Vector2Int Count;
    public Vector2 RandomSize = new Vector2(0.5f, 1.1f);

    public Vector2 SpeedHorizontal = new Vector2(2, 6);
    public Vector2 SpeedVertical = new Vector2(3, 5);
    public float VerticalRatio = 0.5f;

    public Vector2 RandomTorque = new Vector2(0, 1);

    // 使用自定义的碎裂effect表现
    public string CustomKey;

    [Header("Destroy the fragments ?")]
    public float AutoDestroyAfterSeconds = 0;
    public float ExtraRandomDestroySeconds = 0;

    [Header("Destroy StoneFragmentSpawn gameobject ?")]
    public bool AutoDestroySelfGameObject = false;

    // Start is called before the first frame update
    void Start()
    {
        SpawnFragments();
    }

    protected void SpawnFragments()
    {
        // The integer Range excludes its upper bound, so Count (2, 5) yields 2 to 4 fragments and
        // (3, 3) yields 3.
        int count = UnityEngine.Random.Range(Count.x, Count.y);

        if (count <= 0) return;

        Transform parent = null;
        if (LordeTo.Area.Current)
        {
            parent = LordeTo.Area.Current.transform;
        }
        for (int i = 0; i < count; i++)
        {
            GameObject gameObj = GameObject.Instantiate(Prefab, parent);
            if (!string.IsNullOrEmpty(CustomKey))
            {
                // The custom object's first renderer is hidden, and the object is placed at the
                // origin of the fragment's skeleton.
                var customPrefab = SeldaVan.WeaponDataProviderMgr.shared.GenerateGameObject(CustomKey);
                if (customPrefab)
                {
                    var customRenderer = customPrefab.GetComponentInChildren<Renderer>();
                    if (customRenderer)
                        customRenderer.enabled = false;

                    var skeleton = gameObj.GetComponentInChildren<Spine.Unity.SkeletonAnimation>(true);

                    customPrefab.transform.SetParent(skeleton.transform);
                    customPrefab.transform.localPosition = Vector3.zero;
                }
            }

            StoneFragment stoneFragment = gameObj.GetComponentInChildren<StoneFragment>();
            if (stoneFragment)
            {
                // The fragment's Start and Update read these values, and Start first runs after
                // this method returns, so the copies take effect.
                stoneFragment.SpeedHorizontal = SpeedHorizontal;
                stoneFragment.SpeedVertical = SpeedVertical;

                stoneFragment.VerticalRatio = VerticalRatio;

                // Random offset of 0 to 0.3 in x and y from the spawner.
                stoneFragment.transform.position = transform.position + new Vector3(UnityEngine.Random.Range(0f, 0.3f), UnityEngine.Random.Range(0f,0.3f), 0);

                stoneFragment.RandomSize = RandomSize;
                stoneFragment.RandomTorque = RandomTorque;
            }

            DestroyAfterDelay(gameObj);
        }

        if (AutoDestroySelfGameObject)
        {
            Destroy(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// The lifetime is 60 s by default. When AutoDestroyAfterSeconds is above 0.01, it is that
    /// value plus up to |ExtraRandomDestroySeconds|, capped at 30, then plus 30; for example, 5 and
    /// 2 give 35 to 37 s.
    /// </summary>
    private void DestroyAfterDelay(GameObject go)
    {
        float destroySec = 30.0f;

        if (AutoDestroyAfterSeconds > 0.01f)
        {
            destroySec = Mathf.Min(AutoDestroyAfterSeconds + Random.Range(0f, Mathf.Abs(ExtraRandomDestroySeconds)), destroySec);
        }

        destroySec += 30.0f;

        Destroy(go, destroySec);
    }
}
