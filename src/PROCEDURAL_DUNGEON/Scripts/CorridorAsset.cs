/*
 * ScriptableObject that lists corridor prefabs by Category: the straight pieces H and V and four
 * corner pieces. It also maps travel directions to a category. InitPrefabs builds a lookup from
 * Configurations, and ToDictionary throws ArgumentException if the same Category appears twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CorridorAsset : ScriptableObject
{
    [Serializable]
    public class Config
    {
        public Category Category;
        public GameObject Prefab;
    }

    public enum Category
    {
        H,
        V,
        UL,
        UR,
        DL,
        DR,
    }

    public Config[] Configurations;

    public IDictionary<Category, GameObject> InitPrefabs()
    {
        return Configurations.ToDictionary(m => m.Category, m => m.Prefab);
    }

    public static Category ToCategory(Vector2 dir)
    {
        // Any direction with |x| above 0.1 counts as horizontal, even if y is larger.
        if (Mathf.Abs(dir.x) > 0.1f) return Category.H;
        return Category.V;
    }

    /// <summary>
    /// Picks a corner from the new and previous directions. For example, dir (1,0) with preDir
    /// (0,1) gives DR, and dir (0,1) with preDir (1,0) gives UL.
    /// </summary>
    public static Category ToCategory(Vector2 dir, Vector2 preDir)
    {
        var cat = Category.H;

        if (Mathf.Abs(dir.x) > 0.1f)
        {
            if (dir.x > 0) cat = preDir.y > 0 ? Category.DR : Category.UR;
            else cat = preDir.y > 0 ? Category.DL : Category.UL;
        }
        else
        {
            if (dir.y > 0) cat = preDir.x > 0 ? Category.UL : Category.UR;
            else cat = preDir.x > 0 ? Category.DL : Category.DR;
        }

        return cat;
    }
}
