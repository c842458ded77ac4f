/*
 * Keeps a registry of passive skills keyed by string id. Add ignores empty keys and null values
 * and overwrites an existing key. NewPassiveSkill clones the GameObject of the registered skill.
 */
using System.Collections.Generic;
using UnityEngine;
using NorviLor;

public class PassiveSkillCollection : Mivador.Singleton<PassiveSkillCollection>
{
    Dictionary<string, IPassiveSkill> _dict = new Dictionary<string, IPassiveSkill>();

    private PassiveSkillCollection() { }

    public void Add(string key, IPassiveSkill value)
    {
        if (string.IsNullOrEmpty(key) || value == null)
        {
            return;
        }
        _dict[key] = value;
    }

    public GameObject NewPassiveSkill(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        if (!_dict.ContainsKey(key))
        {
            return null;
        }
        
        GameObject obj = null;
        // Returns null when the stored skill is not a MonoBehaviour or Instantiate fails, because
        // the exception is swallowed.
        try
        {
            obj = GameObject.Instantiate(((_dict[key] as MonoBehaviour).gameObject));
        }
        catch
        {
        }

        return obj;
    }
}
