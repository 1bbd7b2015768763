using System;
using System.Collections.Generic;
using UnityEngine;

namespace SBGItems
{
    /// <summary>
    /// Something a player wears while their item's effect runs: built once per player by the item's
    /// builder when the effect starts, on every machine, and taken off when it ends or the gate closes.
    /// </summary>
    internal sealed class Worn
    {
        private readonly ModItem item;
        private readonly Func<PlayerInfo, GameObject> build;
        // A null value records a build that gave nothing; it is not tried again until the effect ends.
        private readonly Dictionary<uint, GameObject> on = new Dictionary<uint, GameObject>();
        private readonly List<uint> off = new List<uint>();

        public Worn(ModItem item, Func<PlayerInfo, GameObject> build)
        {
            this.item = item;
            this.build = build;
        }

        /// <summary>The worn object of a player, null when there is none.</summary>
        public GameObject Of(uint netId) => on.TryGetValue(netId, out var go) ? go : null;

        public void Tick()
        {
            var seen = new HashSet<uint>();
            foreach (PlayerInfo p in Players())
            {
                if (p == null || !Effects.IsActive(p.netId, item)) continue;
                seen.Add(p.netId);
                if (!on.ContainsKey(p.netId)) on[p.netId] = build(p);
            }
            off.Clear();
            foreach (var kv in on) if (!seen.Contains(kv.Key) || (kv.Value is null ? false : kv.Value == null)) off.Add(kv.Key);
            foreach (uint id in off)
            {
                if (on[id] != null) UnityEngine.Object.Destroy(on[id]);
                on.Remove(id);
            }
        }

        private static IEnumerable<PlayerInfo> Players()
        {
            if (GameManager.LocalPlayerInfo != null) yield return GameManager.LocalPlayerInfo;
            if (GameManager.RemotePlayers != null) foreach (PlayerInfo p in GameManager.RemotePlayers) yield return p;
        }

        /// <summary>
        /// The head a wearable sits on and its measures in the head's space, from the avatar's head
        /// mesh: the ears' half width, their height and depth, and the face front. False without a head.
        /// </summary>
        public static bool HeadLocal(PlayerInfo p, out Transform head, out float earHalf, out float earY, out float earZ, out float face)
        {
            head = null; earHalf = earY = earZ = face = 0f;
            PlayerCosmeticsSwitcher sw = p == null || p.Cosmetics == null ? null : p.Cosmetics.Switcher;
            if (sw == null) return false;
            head = Traverse(sw, "headRoot") as Transform;
            var r = Traverse(sw, "headRenderer") as SkinnedMeshRenderer;
            if (head == null || r == null || r.sharedMesh == null) return false;
            Bounds b = r.sharedMesh.bounds;
            Vector3 c = head.InverseTransformPoint(r.transform.TransformPoint(b.center));
            Vector3 s = head.lossyScale, rs = r.transform.lossyScale;
            Vector3 e = new Vector3(b.extents.x * rs.x / s.x, b.extents.y * rs.y / s.y, b.extents.z * rs.z / s.z);
            HeadsetFit.Ears(c.y, c.z, e.x, e.y, out earHalf, out earY, out earZ);
            face = HeadsetFit.FaceFront(c.z, e.z);
            return true;
        }

        private static object Traverse(object o, string field) => HarmonyLib.AccessTools.Field(o.GetType(), field)?.GetValue(o);

        /// <summary>The named model under parent at a local position, unrotated, at a uniform scale.</summary>
        public static GameObject PutLocal(string name, string model, Transform parent, Vector3 local, float scale)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one * scale;
            Looks.Shape(model, go.transform);
            return go;
        }

        /// <summary>The named model under parent at a world position and rotation, at a uniform scale.</summary>
        public static GameObject Put(string name, string model, Transform parent, Vector3 at, Quaternion rot, float scale)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(at, rot);
            go.transform.localScale = Vector3.one * scale;
            Looks.Shape(model, go.transform);
            return go;
        }
    }
}
