/*
 * Replaces the visible equipment in players' hands with models of mod items, and loads the items'
 * icons. SafeTick runs Tick, which visits the local and remote players and keeps one Swap per
 * network id. A Swap is rebuilt only when the hand's equipment, the slot index or the model
 * changes, and swaps of players no longer visited are undone. Models are read once per name from
 * embedded binary resources. Their materials are copies of a toon material taken from the first
 * hidden renderer that qualifies, else a URP lit shader, else Hud.Mat. Held and ModelOf let other
 * code read the swap table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGItems
{
    static class Looks
    {
        /// <summary>
        /// One slot per entry of ItemDefs.All, indexed by the item's numeric value; the loader
        /// starts at 1, so slot 0 is never filled.
        /// </summary>
        static readonly Sprite[] icons = new Sprite[ItemDefs.All.Length];

        // The icon for a worn item, or null to go without.  Icons/<name>.png, embedded.
        static bool iconsLoaded;

        /// <summary>
        /// The first call loads every icon at once. Items whose resource is missing or does not
        /// decode keep a null icon for good, because the flag is set before loading begins.
        /// </summary>
        public static Sprite Icon(ModItem item)
        {
            if (Safe.Off("Looks.Icon")) return null;
            if (!iconsLoaded)
            {
                iconsLoaded = true;
                Assembly asm = typeof(Looks).GetTypeInfo().Assembly;
                for (int i = 1; i < icons.Length; i++)
                {
                    try
                    {
                        // The resource name is the lowercased enum name, so Headphones is looked
                        // up as SBGItems.Icons.headphones.png.
                        Stream st = asm.GetManifestResourceStream("SBGItems.Icons."
                                    + ((ModItem)(byte)i).ToString().ToLowerInvariant() + ".png");
                        if (st == null) { Rt.Log.LogWarning("SBGItems: no icon for " + (ModItem)(byte)i); continue; }
                        using (st)
                        using (MemoryStream ms = new MemoryStream())
                        {
                            st.CopyTo(ms);
                            // The 2×2 size is only a placeholder: LoadImage resizes the texture to
                            // the PNG, and its second argument drops the CPU copy of the pixels.
                            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                            tex.name = "SBGItemsIcon" + i;
                            tex.wrapMode = TextureWrapMode.Clamp;
                            // The sprite's pivot is at its centre, at 100 pixels per unit; a PNG
                            // that fails to decode leaves the slot null.
                            if (tex.LoadImage(ms.ToArray(), true))
                                icons[i] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                                         new Vector2(0.5f, 0.5f), 100f);
                        }
                    }
                    catch (Exception e) { Safe.FailSoft("Looks.Icon", e); }
                }
            }
            return icons[(int)item];
        }

        // Swap each held item's renderers for its model, and back.  A failure that switches this
        // part off undoes every swap.
        public static void SafeTick()
        {
            if (Safe.Off("Looks.Tick")) return;
            try { Tick(); }
            catch (Exception e)
            {
                // Cleanup runs only when FailSoft returns true, and its own exceptions are
                // swallowed so they cannot escape the tick.
                if (Safe.FailSoft("Looks.Tick", e))
                    try { foreach (Swap w in swaps.Values) Undo(w); swaps.Clear(); }
                    catch (Exception) { }
            }
        }

        /// <summary>
        /// Live swaps keyed by the player's netId.
        /// </summary>
        static readonly Dictionary<uint, Swap> swaps = new Dictionary<uint, Swap>();
        /// <summary>
        /// Ids visited during the current tick; any swap whose id is missing here is undone at the
        /// end of that tick.
        /// </summary>
        static readonly HashSet<uint> seen = new HashSet<uint>();
        /// <summary>
        /// Scratch list for those ids, because entries cannot be removed from swaps while its keys
        /// are being enumerated.
        /// </summary>
        static readonly List<uint> gone = new List<uint>();

        static void Tick()
        {
            seen.Clear();
            // When Rt.Dead is set or the gate is off, no player is visited, so every swap is
            // undone on this tick.
            if (!Rt.Dead && Rt.GateOn)
            {
                PlayerInfo me = GameManager.LocalPlayerInfo;
                if (me != null) Check(me, true);
                List<PlayerInfo> remote = GameManager.RemotePlayers;
                if (remote != null)
                    foreach (PlayerInfo p in remote) if (p != null) Check(p, false);
            }
            gone.Clear();
            foreach (uint k in swaps.Keys) if (!seen.Contains(k)) gone.Add(k);
            foreach (uint k in gone) { Undo(swaps[k]); swaps.Remove(k); }
        }

        static void Check(PlayerInfo p, bool isLocal)
        {
            uint id = p.netId;
            seen.Add(id);
            int idx = EquippedIndex(p, isLocal);
            Swap w; swaps.TryGetValue(id, out w);
            // the one we have still holds, which is the common case and must cost nothing
            if (w != null && w.Eq == Hand(p, w.Left) && w.Index == idx && w.Model != null) return;
            ModItem item = HeldModItem(p, idx);
            // An item based on the dueling pistol is shown in the left hand, every other in the right.
            bool left = item != ModItem.None && ItemDefs.Get(item).BaseType == ItemDefs.DuelingPistol;
            // A hand with no current equipment turns the item into None, so only the old swap is
            // undone.
            Equipment eq = Hand(p, left);
            if (eq == null) item = ModItem.None;
            // The old swap is undone before Build runs, so the equipment's renderers are enabled
            // again and Build can measure and hide them.
            if (w != null) { Undo(w); swaps.Remove(id); }
            if (item == ModItem.None || eq == null) return;
            Swap sw = new Swap();
            sw.Eq = eq; sw.Item = item; sw.Index = idx; sw.Left = left;
            // HandT is only set for the left hand; Build then uses it for the rotation and a 1.3
            // size factor.
            sw.HandT = (left && p.LeftHandEquipmentSwitcher != null)
                       ? p.LeftHandEquipmentSwitcher.transform : null;
            // The swap is stored before Build, so if Build throws, the stored swap has no model.
            // The next tick misses the fast path, undoes it and tries again.
            swaps[id] = sw;
            // An item based on coffee also hides whatever the left hand holds.
            Equipment plate = (ItemDefs.Get(item).BaseType == ItemDefs.Coffee && p.LeftHandEquipmentSwitcher != null)
                              ? p.LeftHandEquipmentSwitcher.CurrentEquipment : null;
            Build(sw, plate);
            PlayerCosmeticsSwitcher sc = p.Cosmetics == null ? null : p.Cosmetics.Switcher;
            // The player's cosmetics switcher applies its active render features to the new
            // model's children as well.
            if (sw.Model != null && sc != null) sc.ApplyActiveRenderFeaturesToChildren(sw.Model.transform);
        }

        static Equipment Hand(PlayerInfo p, bool left)
        {
            EquipmentSwitcher s = left ? p.LeftHandEquipmentSwitcher : p.RightHandEquipmentSwitcher;
            return s == null ? null : s.CurrentEquipment;
        }

        // The item in a player's hand: the swap's while it still holds, else what the slot says.
        public static ModItem Held(PlayerInfo p)
        {
            Swap w;
            // A swap is trusted only while its model exists and its equipment is still in that
            // hand; otherwise the item is read from the slot again.
            if (swaps.TryGetValue(p.netId, out w) && w.Model != null && w.Eq != null && w.Eq == Hand(p, w.Left))
                return w.Item;
            return HeldModItem(p, EquippedIndex(p, p.isLocalPlayer));
        }

        public static Transform ModelOf(PlayerInfo p)
        {
            Swap w;
            return swaps.TryGetValue(p.netId, out w) && w.Model != null ? w.Model.transform : null;
        }

        // the slot index the game itself is holding, which for a remote player is the networked one
        static int EquippedIndex(PlayerInfo p, bool isLocal)
        {
            // -1 means no slot; HeldModItem turns it into None.
            if (p.Inventory == null) return -1;
            return isLocal ? p.Inventory.EquippedItemIndex : p.NetworkedEquippedItemIndex;
        }

        // the item held in that slot, if there is one there and it is genuinely ours, or None
        static ModItem HeldModItem(PlayerInfo p, int idx)
        {
            PlayerInventory inv = p.Inventory;
            // Out-of-range indexes, including -1, give None before any slot is read.
            if (inv == null || idx < 0 || idx >= inv.slots.Count) return ModItem.None;
            InventorySlot held = Game.EffectiveSlot(inv, idx);
            // The item is read from the slot's validationSeed through Marker.Decode.
            ModItem m = Marker.Decode(held.validationSeed, true);
            // never trust a marker alone: the slot's base type must match too
            if (m == ModItem.None || ItemDefs.Get(m).BaseType != (int)held.itemType) return ModItem.None;
            return m;
        }

        // Hide the equipment's own renderers (and the plate's, if any) and put the item's model in
        // their place, sized to what it hides.
        static void Build(Swap sw, Equipment plate)
        {
            Equipment eq = sw.Eq;
            bool any = false;
            Bounds b = default(Bounds);
            foreach (Renderer r in eq.GetComponentsInChildren<Renderer>())
            {
                // Disabled renderers and particle, line and trail renderers are neither measured
                // nor hidden.
                if (!r.enabled || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                // The first renderer sets the bounds. Encapsulating into the default Bounds would
                // pull in the origin.
                if (!any) { b = r.bounds; any = true; }
                else b.Encapsulate(r.bounds);
                r.enabled = false;
                sw.Hidden.Add(r);
                // Every hidden renderer is offered to Template until one of them yields a toon
                // template.
                if (toonTemplate == null) Template(r);
            }
            // The plate's renderers are hidden and restored with the rest, but they do not add to
            // the size.
            if (plate != null)
                foreach (Renderer r in plate.GetComponentsInChildren<Renderer>())
                    if (r.enabled) { r.enabled = false; sw.Hidden.Add(r); }

            GameObject model = new GameObject("SBGItemsModel");
            model.transform.SetParent(eq.transform, false);
            // The size is the largest extent of the hidden bounds, clamped to 0.08–0.6, or 0.25
            // when nothing was measured. Bounds of 0.9×0.2×0.1 give 0.6, which becomes 0.78 in the
            // left hand.
            float size = any ? Mathf.Clamp(Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z)), 0.08f, 0.6f) : 0.25f;
            if (any) model.transform.position = b.center;
            model.transform.rotation = sw.HandT != null
                ? sw.HandT.rotation * Quaternion.AngleAxis(90f, Vector3.right) * Quaternion.Euler(0f, 90f, 0f)
                : eq.transform.rotation;
            if (sw.HandT != null) size *= 1.3f;

            // A skateboard takes its size and placement from the owning player instead of from the
            // hidden bounds.
            PlayerInfo owner = sw.Item == ModItem.Skateboard ? eq.GetComponentInParent<PlayerInfo>() : null;
            if (owner != null)
            {
                Transform pt = owner.transform;
                float scale = Mathf.Max(0.01f, pt.lossyScale.y);
                Vector3 side = sw.Left ? -pt.right : pt.right;
                // With a player scale of 1, the size is 1.1. The board sits 0.33 below the
                // equipment along the player's up axis and 0.05 to the side of its hand.
                size = 1.1f * scale;
                model.transform.rotation = Quaternion.AngleAxis(-12f, side) * Quaternion.LookRotation(pt.up, side);
                model.transform.position = eq.transform.position - pt.up * (0.3f * size) + side * (0.05f * scale);
            }
            if (sw.Item == ModItem.Headphones)
            {
                PlayerInfo wearer = eq.GetComponentInParent<PlayerInfo>();
                if (wearer != null)
                    model.transform.position += (-wearer.transform.up * 0.25f + wearer.transform.right * 0.15f) * size;
            }

            // Dividing by the parent's world scale keeps the model's world size near the value of
            // size. A parent scale of 0.5 and a size of 0.25 give a local scale of 0.5; the floor
            // avoids dividing by zero.
            float parentScale = Mathf.Max(0.0001f, eq.transform.lossyScale.x);
            model.transform.localScale = Vector3.one * (size / parentScale);
            // If there is no such model, the empty GameObject is still kept as the swap's model.
            Shape(sw.Item, model.transform);
            int layer = eq.gameObject.layer;
            // Every child, inactive ones included, takes the equipment's layer so it renders the
            // same way.
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = layer;
            sw.Model = model;
        }

        static void Undo(Swap sw)
        {
            // Renderers destroyed in the meantime are skipped. The model itself is removed by
            // Destroy, which takes effect later in the frame.
            foreach (Renderer r in sw.Hidden) if (r != null) r.enabled = true;
            sw.Hidden.Clear();
            if (sw.Model != null) UnityEngine.Object.Destroy(sw.Model);
            sw.Model = null;
        }

        // A material carrying a model's painted atlas: a copy of the toon template when there is one,
        // else of the lit material.  Cached per texture, a failed one too.
        static readonly Dictionary<Texture2D, Material> painted = new Dictionary<Texture2D, Material>();
        /// <summary>
        /// There are two caches, chosen by whether a toon template exists. A null result is stored
        /// too, so a failed atlas is not retried.
        /// </summary>
        static Material Painted(Texture2D tex)
        {
            if (toonTemplate == null)
            {
                Material lm;
                if (paintedLit.TryGetValue(tex, out lm)) return lm;
                try
                {
                    Material lit = Lit(Color.white);
                    lm = lit == null ? null : new Material(lit) { name = "SBGItems painted (lit)" };
                    if (lm != null)
                        lm.SetTexture(lm.HasProperty("_BaseMap") ? "_BaseMap" : "_MainTex", tex);
                }
                catch (Exception e) { Safe.FailSoft("Looks.PaintedLit", e); lm = null; }
                paintedLit[tex] = lm;
                return lm;
            }
            Material m;
            if (painted.TryGetValue(tex, out m)) return m;
            try
            {
                m = new Material(toonTemplate) { name = "SBGItems painted" };
                m.SetTexture("_MainTex", tex);
                // Emissive, normal map and tint mask are turned off so the copied template's own
                // maps do not show over the atlas.
                foreach (string[] kv in new[] { new[] { "_EmissiveEnable", "_EMISSIVEENABLE_ON" },
                                                new[] { "_UseNormalMap", "_USENORMALMAP_ON" },
                                                new[] { "_TintMaskEnable", "_TINTMASKENABLE_ON" } })
                {
                    if (m.HasProperty(kv[0])) m.SetFloat(kv[0], 0f);
                    m.DisableKeyword(kv[1]);
                }
            }
            catch (Exception e) { Safe.FailSoft("Looks.Painted", e); m = null; }
            painted[tex] = m;
            return m;
        }

        // Baked models (`Models/<name>.sbgm`, embedded): the mesh, one colour per submesh and an optional
        // painted atlas.  Loaded once per name and cached, a missing one too.
        static readonly Dictionary<string, (Mesh mesh, Color[] colours, Texture2D atlas)?> meshes
            = new Dictionary<string, (Mesh mesh, Color[] colours, Texture2D atlas)?>();

        /// <summary>
        /// The model name is the lowercased enum name, as with icons.
        /// </summary>
        public static void Shape(ModItem item, Transform m) { Shape(item.ToString().ToLowerInvariant(), m); }

        // Add the named model under m, one material per submesh, casting no shadows.  False when there
        // is no such model.
        public static bool Shape(string name, Transform m)
        {
            (Mesh mesh, Color[] colours, Texture2D atlas)? loaded;
            // The cache stores null for a model that failed to load, so Load runs at most once per
            // name.
            if (!meshes.TryGetValue(name, out loaded)) meshes[name] = loaded = Load(name);
            if (!loaded.HasValue) return false;
            GameObject go = new GameObject("SBGItemsMesh");
            go.transform.SetParent(m, false);
            go.AddComponent<MeshFilter>().sharedMesh = loaded.Value.mesh;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            Color[] colours = loaded.Value.colours;
            Texture2D atlas = loaded.Value.atlas;
            Material[] mats = new Material[colours.Length];
            for (int i = 0; i < colours.Length; i++)
                mats[i] = (atlas != null ? Painted(atlas) : null) ?? Lit(colours[i]);
            // Materials are assigned only if none is null; the method still returns true because
            // the mesh was added.
            if (Array.TrueForAll(mats, x => x != null)) mr.sharedMaterials = mats;
            return true;
        }

        // Measure a model's two cup apertures (HeadsetFit), under the same loader and one-per-name
        // cache as Shape.
        public static bool Cups(string name, out float inner, out float cupY, out float cupZ)
        {
            // The outs are zeroed first, so a false result leaves all three at 0.
            inner = cupY = cupZ = 0f;
            (Mesh mesh, Color[] colours, Texture2D atlas)? loaded;
            if (!meshes.TryGetValue(name, out loaded)) meshes[name] = loaded = Load(name);
            if (!loaded.HasValue) return false;
            Vector3[] v = loaded.Value.mesh.vertices;
            var vx = new float[v.Length]; var vy = new float[v.Length]; var vz = new float[v.Length];
            // HeadsetFit.Cups takes the vertex positions as three separate coordinate arrays.
            for (int i = 0; i < v.Length; i++) { vx[i] = v[i].x; vy[i] = v[i].y; vz[i] = v[i].z; }
            return HeadsetFit.Cups(vx, vy, vz, out inner, out cupY, out cupZ);
        }

        // Compress a decoded atlas when its size allows it, and make it non-readable either way.
        static void Squash(Texture2D tex)
        {
            try
            {
                // Compression needs both sides to be multiples of 4: a width of 510 gives 510 & 3
                // = 2, so that texture is only made non-readable.
                if ((tex.width & 3) != 0 || (tex.height & 3) != 0) { tex.Apply(false, true); return; }
                tex.Compress(false);
                tex.Apply(false, true);
            }
            catch (Exception e) { Safe.FailSoft("Looks.Squash", e); try { tex.Apply(false, true); } catch { } }
        }

        static (Mesh mesh, Color[] colours, Texture2D atlas)? Load(string name)
        {
            if (Safe.Off("Looks.Load")) return null;
            try
            {
                using (Stream st = typeof(Looks).GetTypeInfo().Assembly
                                       .GetManifestResourceStream("SBGItems.Models." + name + ".sbgm"))
                {
                    if (st == null) { Rt.Log.LogWarning("SBGItems: no model " + name); return null; }
                    using (BinaryReader br = new BinaryReader(st))
                    {
                        // Resources without the SBGM tag are rejected as null, and that null is
                        // cached like a missing model.
                        if (new string(br.ReadChars(4)) != "SBGM") return null;
                        // n is the submesh count. Each submesh is stored as an RGB colour, a
                        // vertex count, that many positions and then normals, an index count and
                        // its indexes.
                        int n = br.ReadInt32();
                        List<Vector3> verts = new List<Vector3>();
                        List<Vector3> norms = new List<Vector3>();
                        List<int[]> tris = new List<int[]>();
                        Color[] cs = new Color[n];
                        for (int k = 0; k < n; k++)
                        {
                            cs[k] = new Color(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                            int vc = br.ReadInt32();
                            int baseV = verts.Count;
                            for (int i = 0; i < vc; i++) verts.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                            for (int i = 0; i < vc; i++) norms.Add(new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                            int tc = br.ReadInt32();
                            int[] ti = new int[tc];
                            // Indexes are local to their submesh and are offset by the vertices
                            // read before it; after 100 vertices, index 0 becomes 100.
                            for (int i = 0; i < tc; i++) ti[i] = baseV + br.ReadInt32();
                            tris.Add(ti);
                        }
                        Mesh mesh = new Mesh();
                        mesh.name = "SBGItems_" + name;
                        // 16-bit indexes are used only up to 65000 vertices.
                        mesh.indexFormat = verts.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
                        mesh.SetVertices(verts);
                        mesh.SetNormals(norms);
                        // An optional trailer: one UV per vertex and a PNG atlas painted over the
                        // flat colours.
                        Texture2D atlas = null;
                        // The trailer is read only when more than 4 bytes remain and the tag
                        // matches. It holds one UV pair per vertex of the whole mesh, then a
                        // length-prefixed PNG.
                        if (br.BaseStream.Length - br.BaseStream.Position > 4
                            && new string(br.ReadChars(4)) == "UV01")
                        {
                            var uvs = new List<Vector2>(verts.Count);
                            for (int i = 0; i < verts.Count; i++) uvs.Add(new Vector2(br.ReadSingle(), br.ReadSingle()));
                            byte[] png = br.ReadBytes(br.ReadInt32());
                            // The texture has mipmaps, and LoadImage keeps it readable so Squash
                            // can compress it.
                            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                            tex.name = "SBGItems paint " + name;
                            tex.filterMode = FilterMode.Bilinear;
                            tex.wrapMode = TextureWrapMode.Clamp;
                            // UVs are set only when the image decodes; otherwise the mesh keeps
                            // flat colours.
                            if (tex.LoadImage(png, false))
                            {
                                mesh.SetUVs(0, uvs);
                                Squash(tex);
                                atlas = tex;
                            }
                            else Rt.Log.LogWarning("SBGItems: model " + name + " has an unreadable texture; using flat colours");
                        }
                        // Submeshes are set after all vertices, since every index refers to the
                        // whole vertex list.
                        mesh.subMeshCount = n;
                        for (int k = 0; k < n; k++) mesh.SetTriangles(tris[k], k);
                        mesh.RecalculateBounds();
                        return (mesh, cs, atlas);
                    }
                }
            }
            catch (Exception e) { Safe.FailSoft("Looks.Load", e); return null; }
        }

        static Material toonTemplate;            // copy of the first hidden renderer's toon material, null until one is found

        // Take a hidden renderer's material as the template for the models' materials, if it carries
        // the toon shader's properties.
        static void Template(Renderer r)
        {
            Material src = r.sharedMaterial;                                       // never instantiated
            // Only a material with _1st_ShadeColor, _MainTex and _BaseColor is taken.
            if (src == null || src.shader == null || src.HasProperty("_1st_ShadeColor") == false
                || src.HasProperty("_MainTex") == false || src.HasProperty("_BaseColor") == false) return;
            // A copy, so later changes never alter the game's own material.
            Material t = new Material(src) { name = "SBGItems toon template" };
            toonTemplate = t;
            Rt.Log.LogInfo("SBGItems models use the item material of " + r.name + ": " + src.shader.name);
        }
        /// <summary>
        /// One replaced hand: what was hidden, what replaced it and the state that decides whether
        /// it still holds.
        /// </summary>
        sealed class Swap
        {
            /// <summary>
            /// The equipment object compared each tick with the hand's current one.
            /// </summary>
            public Equipment Eq;
            public int Index;
            public bool Left;
            public Transform HandT;
            public ModItem Item;
            public GameObject Model;
            /// <summary>
            /// Renderers that Undo enables again.
            /// </summary>
            public readonly List<Renderer> Hidden = new List<Renderer>();
        }

        /// <summary>
        /// There are three tiers: a toon copy with a flat colour texture, then a URP lit material,
        /// then Hud.Mat. Each tier is cached by colour.
        /// </summary>
        static Material Lit(Color c)
        {
            if (toonTemplate != null)
            {
                Material t;
                if (toon.TryGetValue(c, out t)) return t;
                try
                {
                    t = new Material(toonTemplate) { name = "SBGItems toon" };
                    // A 4×4 texture of one colour with point filtering. It is made non-readable
                    // once applied.
                    Texture2D flat = new Texture2D(4, 4, TextureFormat.RGBA32, false, false);
                    flat.name = "SBGItems colour";
                    flat.filterMode = FilterMode.Point;
                    Color32[] px = new Color32[16];
                    Color32 c32 = (Color32)c;
                    for (int i = 0; i < px.Length; i++) px[i] = c32;
                    flat.SetPixels32(px);
                    flat.Apply(false, true);
                    t.SetTexture("_MainTex", flat);               // one colour, which is exactly a flat material
                    foreach (string[] kv in new[] { new[] { "_EmissiveEnable", "_EMISSIVEENABLE_ON" },
                                                    new[] { "_UseNormalMap", "_USENORMALMAP_ON" },
                                                    new[] { "_TintMaskEnable", "_TINTMASKENABLE_ON" } })
                    {
                        if (t.HasProperty(kv[0])) t.SetFloat(kv[0], 0f);
                        t.DisableKeyword(kv[1]);
                    }
                }
                catch (Exception e) { Safe.FailSoft("Looks.Toon", e); toonTemplate = null; t = null; }
                if (t != null) { toon[c] = t; return t; }
            }
            Material m;
            if (lit.TryGetValue(c, out m)) return m;
            // The shader search runs once, preferring Simple Lit over Lit.
            if (litSearched == false)
            {
                litSearched = true;
                foreach (string n in new[] { "Universal Render Pipeline/Simple Lit", "Universal Render Pipeline/Lit" })
                    if ((litShader = Shader.Find(n)) != null) break;
                Rt.Log.LogInfo("SBGItems models use shader: " + (litShader == null ? "unlit fallback" : litShader.name));
            }
            if (litShader == null) m = Hud.Mat(c);
            else
            {
                m = new Material(litShader);
                m.SetColor("_BaseColor", c);
                // Only shaders with a _Smoothness property get it.
                if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.35f);
            }
            lit[c] = m;
            return m;
        }
        static Shader litShader;                 // the URP fallback when there is no toon template
        /// <summary>
        /// Set after the first search, so a missing shader is not looked up again.
        /// </summary>
        static bool litSearched;
        /// <summary>
        /// Painted materials made without a toon template, keyed by atlas; null entries mark
        /// failures.
        /// </summary>
        static readonly Dictionary<Texture2D, Material> paintedLit = new Dictionary<Texture2D, Material>();
        /// <summary>
        /// Toon materials per colour.
        /// </summary>
        static readonly Dictionary<Color, Material> toon = new Dictionary<Color, Material>();
        /// <summary>
        /// Lit or Hud.Mat materials per colour.
        /// </summary>
        static readonly Dictionary<Color, Material> lit = new Dictionary<Color, Material>();
    }
}
