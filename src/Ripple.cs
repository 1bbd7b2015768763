/*
 * Draws a world-space sphere that grows around a point and then collapses, tied to one player's
 * renderers, using URP's render graph. Preload starts an asynchronous load of an embedded asset
 * bundle. SafeTick runs Tick each frame, which turns the finished load into a material and a
 * WorldPass, ends a shrink that has run its course, and refreshes the Rend/Sub lists. Begin sets
 * the shared static state and subscribes OnBegin, which enqueues the pass for the game camera;
 * recording then reads Radius, the centre and the renderer lists. Off clears that state and
 * unsubscribes, and Tick or Record failures reported by FailSoft also call it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace SBGItems
{
    // The World's ripple. A world-space sphere grows around a point, then shrinks back to nothing. Two passes share
    // this class: the mask over the user's renderers, and a blit before post-processing. Built on the render graph.
    internal static class Ripple
    {
        const float GrowSeconds = 1.2f;
        const float ShrinkSeconds = 0.6f;
        /// <summary>
        /// MaxRadius is the cubic's coefficient, so growth approaches 2 + 600 = 602 just before
        /// GrowSeconds pass; from then on Radius returns 1e7.
        /// </summary>
        const float MaxRadius = 600f;

        /// <summary>
        /// Stays null until Loaded succeeds, and Loaded resets it to null on an exception; Begin
        /// refuses to start while it is null.
        /// </summary>
        static Material mat;
        /// <summary>
        /// Records whether OnBegin is subscribed, so repeated Begin calls add the handler once and
        /// Off removes it once.
        /// </summary>
        static bool hooked;
        /// <summary>
        /// The pending load started by Preload; Tick polls it and Loaded clears it, so the bundle
        /// is consumed once.
        /// </summary>
        static AssetBundleCreateRequest req;
        static WorldPass pass;
        /// <summary>
        /// Network id of the player whose renderers Tick collects on each refresh.
        /// </summary>
        static uint user;
        static Vector3 centre;
        /// <summary>
        /// t0 is the Time.time when growth began; shrinkFrom is the radius captured by End that the
        /// shrink lerps down from.
        /// </summary>
        static float t0, shrinkFrom;
        static bool on;
        static int refreshFrame = -1000;
        /// <summary>
        /// Parallel lists where entry i pairs a renderer with one submesh index, so a renderer with
        /// 3 submeshes appears 3 times; the mask pass reads them when it executes.
        /// </summary>
        internal static readonly List<Renderer> Rend = new List<Renderer>();
        internal static readonly List<int> Sub = new List<int>();
        /// <summary>
        /// Reused buffer for GetComponentsInChildren, emptied after each refresh.
        /// </summary>
        static readonly List<Renderer> scratch = new List<Renderer>();

        /// <summary>
        /// _SBGI_World carries the centre in xyz and the radius in w; _SBGI_World2 carries a
        /// radius-dependent term, the constant 0.015 and the centre's viewport xy; _SBGI_WorldMask
        /// is bound globally after the mask pass.
        /// </summary>
        static readonly int WorldId = Shader.PropertyToID("_SBGI_World");
        static readonly int World2Id = Shader.PropertyToID("_SBGI_World2");
        static readonly int MaskId = Shader.PropertyToID("_SBGI_WorldMask");
        /// <summary>
        /// Scale (1,1) and offset (0,0) for Blitter, so each blit covers the whole source.
        /// </summary>
        static readonly Vector4 Whole = new Vector4(1f, 1f, 0f, 0f);

        // Starts the world around `who`. False if the material is not ready or one of its call sites is switched off.
        public static bool Begin(uint who, Vector3 at)
        {
            // All three display sites must be live, because with Tick, OnBegin or Record switched
            // off the effect could not refresh, be drawn or end.
            if (mat == null || Safe.Off("Ripple.Tick") || Safe.Off("Ripple.OnBegin") || Safe.Off("Ripple.Record")) return false;
            user = who;
            centre = at;
            t0 = Time.time;
            // -1 means not shrinking, so a restart during a shrink cancels it.
            shrinkT0 = -1f;
            on = true;
            refreshFrame = -1000;                 // first tick refreshes, the rest wait
            if (!hooked)
            {
                RenderPipelineManager.beginCameraRendering += OnBegin;
                hooked = true;
            }
            return true;
        }

        // Starts the shrink. A second End while shrinking does nothing.
        public static void End()
        {
            if (!on || shrinkT0 >= 0f) return;
            // Capturing the current radius lets the shrink start from wherever growth reached;
            // Radius caps it at 120, so an End after full growth (1e7) shrinks from 120.
            shrinkFrom = Radius(Time.time);
            shrinkT0 = Time.time;
        }

        /// <summary>
        /// Stops the effect at once, empties the lists so the mask pass draws nothing, and
        /// unsubscribes; a second call changes nothing further.
        /// </summary>
        public static void Off()
        {
            on = false;
            shrinkT0 = -1f;
            Rend.Clear();
            Sub.Clear();
            if (hooked)
            {
                RenderPipelineManager.beginCameraRendering -= OnBegin;
                hooked = false;
            }
        }

        // Per frame: picks up the loaded bundle, ends a finished shrink, and every 30 frames collects the
        // user's renderers with each of their submeshes.
        public static void SafeTick()
        {
            // Once the site is switched off this returns early; when FailSoft reports the third
            // strike, Off tears the effect down.
            if (Safe.Off("Ripple.Tick")) return;
            try { Tick(); }
            catch (Exception e) { if (Safe.FailSoft("Ripple.Tick", e)) Off(); }
        }

        static void Tick()
        {
            // The bundle is picked up even while the effect is off, so a later Begin can succeed.
            if (req != null && req.isDone) Loaded();
            if (!on) return;
            // For example, an End at 10.0 s leads to Off on the first tick at or after 10.6 s.
            if (shrinkT0 >= 0f && Time.time - shrinkT0 >= ShrinkSeconds) { Off(); return; }
            if (Time.frameCount - refreshFrame < 30) return;
            refreshFrame = Time.frameCount;
            // Both lists are cleared before the player lookup, so a missing player leaves nothing
            // drawn rather than stale renderers.
            Rend.Clear();
            Sub.Clear();
            PlayerInfo p = Game.PlayerByNetId(user);
            if (p == null) return;
            // The false argument leaves out inactive children.
            p.GetComponentsInChildren<Renderer>(false, scratch);
            foreach (Renderer r in scratch)
            {
                // Skinned renderers give their shared mesh directly, MeshRenderers need a
                // MeshFilter, and any other renderer kind is skipped.
                Mesh m = r is SkinnedMeshRenderer s ? s.sharedMesh
                       : r is MeshRenderer && r.TryGetComponent(out MeshFilter f) ? f.sharedMesh : null;
                if (m == null) continue;
                for (int i = 0; i < m.subMeshCount; i++) { Rend.Add(r); Sub.Add(i); }
            }
            scratch.Clear();
        }

        // A cubic curve on the way in, and a 120-capped lerp to 0 on the way out.
        internal static float Radius(float now)
        {
            // During the shrink, with shrinkFrom 80 and 0.3 s of the 0.6 s gone, Lerp(80, 0, 0.5)
            // = 40; Mathf.Lerp clamps t, so the radius stays 0 afterwards.
            if (shrinkT0 >= 0f)
                return Mathf.Lerp(Mathf.Min(shrinkFrom, 120f), 0f, (now - shrinkT0) / ShrinkSeconds);
            // At 0.6 s after Begin, t = 0.5 gives 2 + 600 × 0.125 = 77; once t reaches 1 the
            // radius is 1e7.
            float t = (now - t0) / GrowSeconds;
            return t >= 1f ? 1e7f : 2f + MaxRadius * t * t * t;
        }

        /// <summary>
        /// Time.time when the shrink began, or -1 while growing or idle; Begin and Off reset it and
        /// End sets it.
        /// </summary>
        static float shrinkT0 = -1f;

        // The shader bundle is loaded asynchronously from the plugin's embedded resources.
        public static void Preload()
        {
            try
            {
                // A missing resource gives a null stream, handled below by logging and returning.
                using (Stream s = typeof(Ripple).Assembly.GetManifestResourceStream("SBGItems.Shaders.sbgitems.bundle"))
                {
                    if (s == null) { Rt.Log.LogWarning("SBGItems: shader bundle missing from the DLL, The World uses the grey fallback"); return; }
                    MemoryStream ms = new MemoryStream();
                    s.CopyTo(ms);
                    // Tick notices completion and calls Loaded.
                    req = AssetBundle.LoadFromMemoryAsync(ms.ToArray());
                }
            }
            catch (Exception e) { Safe.FailSoft("Ripple.Preload", e); }
        }

        // A failed bundle is the fallback, not a dead mod.
        static void Loaded()
        {
            // req is cleared before anything can throw, so Tick never calls Loaded twice for one
            // load.
            AssetBundle b = req.assetBundle;
            req = null;
            try
            {
                if (b == null) { Rt.Log.LogWarning("SBGItems: shader bundle could not be read, The World uses the grey fallback"); return; }
                Shader s = null;
                // If several shaders share the name, the last one wins.
                foreach (Shader x in b.LoadAllAssets<Shader>()) if (x.name == "Hidden/SBGItems/World") s = x;
                // Unload(false) frees the bundle but keeps the assets already loaded, so the
                // shader remains usable.
                b.Unload(false);
                if (s == null || !s.isSupported) { Rt.Log.LogWarning("SBGItems: world shader missing or unsupported, The World uses the grey fallback"); return; }
                Material m = new Material(s);
                m.hideFlags = HideFlags.HideAndDontSave;
                mat = m;
                // The pass exists only once a usable material does, and OnBegin checks for it.
                pass = new WorldPass();
            }
            catch (Exception e) { Safe.FailSoft("Ripple.Loaded", e); mat = null; }
        }

        /// <summary>
        /// Runs for every camera URP renders; only the game camera gets the pass, enqueued each
        /// time that camera begins rendering.
        /// </summary>
        static void OnBegin(ScriptableRenderContext ctx, Camera cam)
        {
            if (Rt.Dead || !on || pass == null || Safe.Off("Ripple.OnBegin")) return;
            try
            {
                if (cam != GameManager.Camera) return;
                ScriptableRenderer r = cam.GetUniversalAdditionalCameraData()?.scriptableRenderer;
                if (r != null) r.EnqueuePass(pass);
            }
            catch (Exception e) { Safe.FailSoft("Ripple.OnBegin", e); }
        }

        /// <summary>
        /// Per-pass data that the render graph hands to the render functions.
        /// </summary>
        sealed class MaskData { public Material Mat; }
        sealed class BlitData { public Material Mat; public TextureHandle Src; public int Pass; }

        sealed class WorldPass : ScriptableRenderPass
        {
            public WorldPass()
            {
                renderPassEvent = RenderPassEvent.BeforeRenderingPostProcessing;
                // Requests the camera depth texture, which the mask pass and both blits bind.
                ConfigureInput(ScriptableRenderPassInput.Depth);
            }

            public override void RecordRenderGraph(RenderGraph g, ContextContainer fd)
            {
                if (Safe.Off("Ripple.Record")) return;
                try { Record(g, fd); }
                catch (Exception e) { Safe.FailSoft("Ripple.Record", e); Ripple.Off(); }
            }

            static void Record(RenderGraph g, ContextContainer fd)
            {
                UniversalResourceData res = fd.Get<UniversalResourceData>();
                UniversalCameraData cd = fd.Get<UniversalCameraData>();
                // The passes read and write activeColorTexture as a texture, so the frame is
                // skipped when drawing straight to the back buffer or when depth or color is
                // missing.
                if (Ripple.mat == null || res.isActiveTargetBackBuffer) return;
                if (!res.cameraDepthTexture.IsValid() || !res.activeColorTexture.IsValid()) return;

                float r = Ripple.Radius(Time.time);
                Vector3 s = cd.camera.WorldToViewportPoint(Ripple.centre);
                // Viewport position of the centre; when it lies behind the camera (z < 0), x and y
                // are mirrored, so 0.2, 0.3 becomes 0.8, 0.7.
                if (s.z < 0f) { s.x = 1f - s.x; s.y = 1f - s.y; }
                Ripple.mat.SetVector(WorldId, new Vector4(Ripple.centre.x, Ripple.centre.y, Ripple.centre.z, r));
                // x grows with the radius and caps at 12: a radius of 100 gives 1.5 + 5 = 6.5, and
                // any radius from 210 up gives 12.
                Ripple.mat.SetVector(World2Id, new Vector4(Mathf.Min(1.5f + r * 0.05f, 12f), 0.015f, s.x, s.y));

                // The mask is R8, without depth and without MSAA.
                RenderTextureDescriptor desc = cd.cameraTargetDescriptor;
                desc.depthBufferBits = 0;
                desc.depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.None;
                desc.msaaSamples = 1;
                RenderTextureDescriptor maskDesc = desc;
                maskDesc.graphicsFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.R8_UNorm;
                // Created cleared and point-filtered; after the pass it is exported globally as
                // _SBGI_WorldMask for the grey blit to sample.
                TextureHandle mask = UniversalRenderer.CreateRenderGraphTexture(g, maskDesc, "_SBGIWorldMask", true, FilterMode.Point, TextureWrapMode.Clamp);
                using (IRasterRenderGraphBuilder mb = g.AddRasterRenderPass<MaskData>("SBGItems world mask", out MaskData md))
                {
                    md.Mat = Ripple.mat;
                    mb.UseTexture(res.cameraDepthTexture);
                    mb.SetRenderAttachment(mask, 0);
                    mb.SetGlobalTextureAfterPass(mask, MaskId);
                    // Culling is off, so the pass runs whatever the graph concludes about its
                    // output being used.
                    mb.AllowPassCulling(false);
                    mb.SetRenderFunc((MaskData d, RasterGraphContext c) =>
                    {
                        // The lists are read at execution time; destroyed or disabled renderers
                        // are skipped, and each draw uses shader pass 2 with its submesh index.
                        for (int i = 0; i < Ripple.Rend.Count; i++)
                        {
                            Renderer rn = Ripple.Rend[i];
                            if (rn != null && rn.enabled) c.cmd.DrawRenderer(rn, d.Mat, Ripple.Sub[i], 2);
                        }
                    });
                }

                // Matches the camera target without depth or MSAA, and is not cleared because the
                // copy blit overwrites it.
                TextureHandle copy = UniversalRenderer.CreateRenderGraphTexture(g, desc, "_SBGIWorldCopy", false, FilterMode.Bilinear, TextureWrapMode.Clamp);
                // The colour is copied out first because pass 0 writes back into
                // activeColorTexture while sampling the image.
                Blit(g, "SBGItems world copy", res.activeColorTexture, 1, copy, res.cameraDepthTexture, default);   // pass 1
                Blit(g, "SBGItems world grey", copy, 0, res.activeColorTexture, res.cameraDepthTexture, mask);       // pass 0, with the mask
            }

            /// <summary>
            /// Adds one full-screen raster pass drawing src through the given shader pass into dst;
            /// depth and an optional extra texture are declared as reads, and an invalid extra such
            /// as default is left out.
            /// </summary>
            static void Blit(RenderGraph g, string name, TextureHandle src, int shaderPass, TextureHandle dst, TextureHandle depth, TextureHandle extra)
            {
                using (IRasterRenderGraphBuilder b = g.AddRasterRenderPass<BlitData>(name, out BlitData d))
                {
                    d.Mat = Ripple.mat;
                    d.Src = src;
                    d.Pass = shaderPass;
                    b.UseTexture(src);
                    b.UseTexture(depth);
                    if (extra.IsValid()) b.UseTexture(extra);
                    // WriteAll means the previous contents are not loaded, since the full-screen
                    // blit replaces every pixel.
                    b.SetRenderAttachment(dst, 0, AccessFlags.WriteAll);
                    b.AllowPassCulling(false);
                    b.SetRenderFunc((BlitData p, RasterGraphContext c) => Blitter.BlitTexture(c.cmd, p.Src, Ripple.Whole, p.Mat, p.Pass));
                }
            }
        }
    }
}
