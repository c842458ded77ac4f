/*
 * Instantiates configured unit prefabs under a root transform, activates the root, and returns
 * their UnitControllers. When directional is set and the given vector is one of the four axes,
 * only configs whose Direction letter matches it are spawned; otherwise every config is.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SeldaVan
{
    
    public class UnitSpawner:MonoBehaviour
    {
        [SerializeField]
        private bool directional;

        [SerializeField]
        private Transform unitRoot;

        [SerializeField]
        private Config[] units;

        /// <summary>
        /// children and directions are parallel arrays: index i pairs a letter with its vector,
        /// such as 'W' with Vector2.left.
        /// </summary>
        private static readonly char[] children = { 'N', 'S', 'W', 'E' };
        private static readonly Vector2[] directions = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };

        public IEnumerable<UnitController> Spawn(Vector2 dir)
        {
            var enumer = units.AsEnumerable();
            var list = new List<GameObject>();
            if (directional)
            {
                for (int i = 0, imax = directions.Length;i < imax; ++i)
                {
                    // Uses Vector2 equality, so a vector that is not one of the four axes leaves
                    // every config selected.
                    if (directions[i] == dir)
                    {
                        enumer = units.Where(m => m.Direction == children[i]);
                        break;
                    }
                }
            }

            foreach (var u in enumer)
            {
                var unit = Instantiate(u.Prefab);
                unit.transform.SetParent(unitRoot);
                unit.transform.localPosition = u.Position;
                list.Add(unit);
            }

            // The root is activated only after all units are parented and placed.
            unitRoot.gameObject.SetActive(true);

            // Select is lazy, so GetComponent runs when the caller enumerates, and a unit without
            // a UnitController yields null.
            return list.Select(m => m.GetComponent<UnitController>());
        }

        #region Operations

        [System.Serializable]
        public class Config
        {
            public GameObject Prefab;
            public Vector2 Position;
            public char Direction;
        }

        #endregion
    }
}
