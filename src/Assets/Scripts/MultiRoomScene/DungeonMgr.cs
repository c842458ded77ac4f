/*
 * Keeps static registries of rooms by id and of tunnels, and manages scene lights and enemy
 * assignment for them. The active instance is set in Awake, which also preloads the listed
 * Resources folders; the lighting and spawn helpers depend on it. Rooms and tunnels register
 * themselves through AddRoom and AddTunnel; Clear empties the registries, and DestroyAll also
 * destroys the objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace LordeTo
{
    public class DungeonMgr : MonoBehaviour
    {
        /// <summary>
        /// Static, so entries persist across scene loads until Clear or DestroyAll runs.
        /// </summary>
        private static Dictionary<int, Room> allRooms = new Dictionary<int, Room>();
        private static HashSet<RoomTunnel> allTunnels = new HashSet<RoomTunnel>();

        public static DungeonMgr active { get; private set; }

        public UnityEngine.Light[] DefaultLights;

        public static IEnumerable<RoomTunnel> Corridors
        {
            get { return allTunnels; }
        }

        [SerializeField] string[] preloadAssets;

        public static int UnitSpawnIndex { get; set; }

        void Awake()
        {
            active = this;
            foreach (var asset in preloadAssets)
            {
                Resources.LoadAll(asset);
            }
        }

        public static void EnableDefaultLights(Room room)
        {
            if(!active)
                return;

            // Rooms with their own directional light turn all default lights off.
            if (room.HasDirectionalLight)
            {
                foreach (var light in active.DefaultLights)
                {
                    light.gameObject.SetActive(false);
                }
            }
            else
            {
                // Otherwise one random default light stays on, and the room's point lights are on
                // only when index 0 is picked; e.g. with 3 lights, idx 1 lights only the second,
                // and point lights stay off.
                var idx = UnityEngine.Random.Range(0, active.DefaultLights.Length);
                for (var i = 0; i < active.DefaultLights.Length; i++)
                {
                    active.DefaultLights[i].gameObject.SetActive(i == idx);
                }
                room.EnablePointLights(idx == 0);
            }
        }

        private static void EnableDirectionalLights()
        {
            if(!active)
                return;

            var idx = UnityEngine.Random.Range(0, active.DefaultLights.Length);
            for (var i = 0; i < active.DefaultLights.Length; i++)
            {
                active.DefaultLights[i].gameObject.SetActive(i == idx);
            }
        }

        private static IEnumerable<Renderer> GetGrounds(Area obj)
        {
            // Only active sprite renderers on the Background sorting layer are returned.
            return obj.GetComponentsInChildren<SpriteRenderer>()
                .Where(m => m && m.sortingLayerName.Equals("Background")).Select(m => m as Renderer);
        }

        public static void Clear()
        {
            allRooms.Clear();
            allTunnels.Clear();
        }

        public static void DestroyAll()
        {
            // Entries already destroyed are skipped by the Unity null check before Destroy.
            foreach (var room in allRooms.Values.Where(m=>m))
            {
                Destroy(room.gameObject);
            }

            foreach (var tunnel in allTunnels.Where(m=>m))
            {
                Destroy(tunnel.gameObject);
            }
            Clear();
        }

        public static void DisableOtherRooms(Room room)
        {
            try
            {
                // Sets the room's lighting, then activates every registered room; any exception is
                // only logged.
                EnableDefaultLights(room);
                foreach (var r in allRooms.Values)
                {
                    r.gameObject.SetActive(true);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Exception upon DisableOtherRooms:\n" + e.Message);
            }
        }

        public static void DisableOtherTunnels(RoomTunnel tunnel)
        {
            // Picks a random default light, then activates every registered room and tunnel.
            EnableDirectionalLights();
            foreach (var room in allRooms.Values)
            {
                room.gameObject.SetActive(true);
            }
            foreach (var t in allTunnels)
            {
                t.gameObject.SetActive(true);
            }
        }

        public static void AddRoom(int id, Room room)
        {
            // Dictionary.Add throws if the id is already registered.
            allRooms.Add(id, room);
        }

        public static Room FindRoom(int id)
        {
            if (allRooms.ContainsKey(id))
            {
                return allRooms[id];
            }
            return null;
        }

        public static void UpdateUnitSpawnConfig(UnitConfig[] UnitConfigs, IEnumerable<int> roomIds, bool custom = false)
        {
            // Requires the active instance to exist; its IUnitSpawner is given to every matched
            // room.
            var spawner = active.GetComponent<IUnitSpawner>();
            var configList = new List<UnitConfig>(UnitConfigs);
            foreach (var roomId in roomIds)
            {
                Room room;
                // Ids not registered are skipped.
                if (allRooms.TryGetValue(roomId, out room))
                {
                    var idx = UnityEngine.Random.Range(0, configList.Count);
                    room.Spawner = spawner;
                    room.CanSpawnUnits = true;
                    room.DoorConfig = Room.DoorType.AutoGen;
                    room.UnitConfig = configList[idx];
                    // Normal configs are removed after use, so no two rooms share one, while other
                    // categories can repeat; e.g. with Normal A and non-Normal B over three rooms,
                    // once A is taken the rest get B. The list must not run empty, or the index
                    // read throws.
                    if (room.UnitConfig.Category == UnitCategory.Normal)
                        // normal enemies sent once
                        configList.RemoveAt(idx);
                }
            }
        }
        
        public static void UpdateUnitSpawnConfig(Room room)
        {
            // Picks a random config from every UnitConfig asset under Resources/UnitConfig.
            var configList = Resources.LoadAll<UnitConfig>("UnitConfig").ToList();
            var idx = UnityEngine.Random.Range(0, configList.Count);
            room.UnitConfig = configList[idx];
            if (room.UnitConfig.Category == UnitCategory.Normal)
                // normal enemies sent once
                configList.RemoveAt(idx);
        }
        
        public static void AddTunnel(RoomTunnel tunnel)
        {
            // The set ignores a tunnel that is already registered.
            allTunnels.Add(tunnel);
        }
    }
}
