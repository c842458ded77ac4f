/*
 * Owns the world-space canvas and a pool of UI objects keyed by prefab. Start makes three inactive
 * copies of each uiPrefabs entry. GetCachedObject matches a prefab by the name after the path's
 * last '/' and hands out a pooled or new copy. CacheObject deactivates a copy and returns it to
 * its pool, and CleanCache trims each pool back to three. Update re-selects the last selected UI
 * object whenever the selection is cleared.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class WorldSpaceCanvas : Mivador.CurrentBaseT<WorldSpaceCanvas>
{
	public Canvas WorldCanvas { get; private set; }

    [SerializeField]
    private GameObject[] uiPrefabs;
	[SerializeField]
	private GameObject[] bloodyEffects;

    private GameObject selectedObject;
    
    private Dictionary<GameObject, Stack<GameObject>> cache;
    
    public const float InfoPanelScale = 0.005f;

    /// <summary>
    /// The number of copies made per prefab at Start, and the floor that CleanCache trims down to.
    /// </summary>
    private const int MinCount = 3;

    private void Start()
    {
        // 初始化界面缓存
        cache = new Dictionary<GameObject, Stack<GameObject>>();
        foreach (GameObject prefab in uiPrefabs)
        {
            Stack<GameObject> objStack = new Stack<GameObject>();

            // 创建示例个数的UI
            for (int i = 0; i < MinCount; i++)
            {
                GameObject go = Instantiate(prefab);
                go.transform.SetParent(this.transform);
                go.SetActive(false);
                objStack.Push(go);
            }
            
            cache.Add(prefab, objStack);
        }

        WorldCanvas = GetComponent<Canvas>();
    }

    private void Update()
    {
        if (EventSystem.current == null)
            return;

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            selectedObject = EventSystem.current.currentSelectedGameObject;
            return;
        }

        if (selectedObject != null)
        {
            EventSystem.current.SetSelectedGameObject(selectedObject);
        }
    }

    /// <summary>
    /// 获取某个已缓存的对象
    /// </summary>
    public GameObject GetCachedObject(string resourcePath)
    {
        string prefabName = resourcePath;
        // For example, "A/B" looks up a prefab named "B"; a path with no '/' is used whole.
        int lastSplashIndex = resourcePath.LastIndexOf('/');
        if (lastSplashIndex >= 0)
        {
            prefabName = resourcePath.Substring(lastSplashIndex + 1);
        }
        GameObject goPrefab = uiPrefabs.FirstOrDefault(m => m.name.Equals(prefabName));
        GameObject goObject = null;
        Stack<GameObject> objStack;
        if (goPrefab != null && cache.TryGetValue(goPrefab, out objStack) && objStack.Count > 0)
        {
            // 如果有缓存就给予其使用
            goObject = objStack.Pop();
            // A pooled copy destroyed elsewhere compares equal to null, so a new instance replaces
            // it below.
            if (goObject != null)
            {
                goObject.SetActive(true);
            }
        }
        if (goObject == null)
        {
            if (goPrefab == null)
            {
                // Prefabs not in uiPrefabs are loaded on every such call and get an empty pool, so
                // CacheObject can later match them by name. The path must name a prefab that can
                // be loaded.
                goPrefab = Resources.Load<GameObject>(resourcePath);
                if (!cache.ContainsKey(goPrefab))
                    cache.Add(goPrefab, new Stack<GameObject>());
            }
            // 其他情况则实例化对象
            goObject = Instantiate(goPrefab);
        }
        goObject.transform.SetParent(this.transform);
        return goObject;
    }

    /// <summary>
    /// 将某个对象返回到缓存
    /// </summary>
    public void CacheObject(string resourcePath, GameObject obj)
    {
        string prefabName = resourcePath;
        int lastSplashIndex = resourcePath.LastIndexOf('/');
        if (lastSplashIndex >= 0)
        {
            prefabName = resourcePath.Substring(lastSplashIndex + 1);
        }
        // Finds pools by prefab name, so copies of Resources-loaded prefabs are accepted too.
        // Objects with unknown names are destroyed rather than pooled.
        GameObject goPrefab = cache.Keys.FirstOrDefault(m => m.name.Equals(prefabName));

        if (goPrefab == null)
        {
            Destroy(obj);
            return;
        }

        Stack<GameObject> objStack;
        if (cache.TryGetValue(goPrefab, out objStack))
        {
            // 缓存取消显示该物体
            obj.SetActive(false);
            objStack.Push(obj);
        }
    }

    public void CleanCache()
    {
        // Guards against calls made before Start has built the pools.
        if (cache == null)
            return;

        foreach (var item in cache.Values)
        {
            // Only surplus objects are destroyed; a pool holding three or fewer is left alone.
            while (item.Count > MinCount)
                Destroy(item.Pop());
        }
    }
	
	public void ShowBloodyEffect(Vector3 position)
	{
		// Random.Range with ints excludes the upper bound, so every entry can be picked;
		// bloodyEffects needs at least one entry.
		int index = Random.Range(0, this.bloodyEffects.Length);
		GameObject go = Instantiate(this.bloodyEffects[index]);
		go.transform.position = position;
		go.transform.localScale = Vector3.one;
		int rnd = Random.Range(0, 360);
		// A random whole-degree turn about the z axis, from 0 to 359.
		go.transform.rotation = Quaternion.AngleAxis(rnd, Vector3.forward);
	}
}
