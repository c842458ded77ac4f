/*
 * Scans an assembly for concrete component types marked with either of two attributes, and gives
 * each one not yet present its own GameObject that is kept across scene loads.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 为每个自动加载的组件类创建一个常驻的GameObject
    /// </summary>
    public class MRGameObject
    {
        private MRGameObject()
        {
        }

        public void AutoLoadComponentWithMRAttribute(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                {
                    continue;
                }
                // Attributes are checked on the type itself only, not inherited from base classes.
                if (!type.IsDefined(typeof(MRCAttribute), false) && !type.IsDefined(typeof(MELRAVEXAttribute), false))
                {
                    continue;
                }
                // A type that already has a loaded instance is skipped, so running the scan twice
                // does not create duplicates.
                if (UnityEngine.Object.FindObjectOfType(type) != null)
                {
                    continue;
                }
                var go = new GameObject("[MRC] " + type.Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                go.AddComponent(type);
            }
        }
    }
}
