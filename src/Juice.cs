using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace SBGItems
{
    /// <summary>
    /// Feedback for items:
    ///   Flash / Kick -- screen feedback. Kick offsets the main camera transform per render:
    ///     local offset + eulers, restored after the camera has rendered.
    ///   Squash(wide,tall,dur,delay?) pops the player bones; PopScale pops a transform's
    ///     scale; Tilt tips a transform about a local axis.
    /// </summary>
    internal static class Juice
    {
        private const float FlashFade = 0.07f, FlashSnap = 0.01f, FlashPeak = 0.85f;
        private const int MaxKicks = 4; // overlapping kicks compose

        private static bool ScreenOn =>
            !Rt.Dead && Cfg.ScreenEffects != null && Cfg.ScreenEffects.Value && !Safe.Off("Juice.Cam");

        // ---- Screen flash (OnGUI, self-clearing: nothing to undo) ----------
        private static float flashAt = -10f;
        public static void Flash()
        {
            if (!ScreenOn) return;
            flashAt = Time.unscaledTime;
            Safe.Verbose("juice: flash");
        }

        // ---- Camera kick: the offset is applied in beginCameraRendering on the main camera
        // only, added to its current transform, and restored in endCameraRendering.
        // The render hooks are removed once every kick has decayed; Abort() restores the
        // camera and removes the hooks at once.
        private struct CamKick { public float T0, Snap, Settle; public Vector3 Pos, Euler; }
        private static readonly CamKick[] kicks = new CamKick[MaxKicks];
        private static int nKicks;
        private static bool hooked, applied;
        private static Vector3 savedPos;
        private static Quaternion savedRot;

        public static void Kick(Vector3 pos, Vector3 euler, float snap, float settle)
        {
            if (!ScreenOn) return;
            var k = new CamKick { T0 = Time.unscaledTime, Snap = snap, Settle = settle, Pos = pos, Euler = euler };
            // After swap-removes the slot order is arbitrary, so with four live kicks a fifth
            // replaces whichever kick sits in slot 3, not necessarily the oldest.
            if (nKicks < MaxKicks) kicks[nKicks++] = k; else kicks[MaxKicks - 1] = k; // full: overwrite the last slot
            // The flag keeps the handlers from being subscribed twice while kicks overlap.
            if (!hooked)
            {
                RenderPipelineManager.beginCameraRendering += OnBegin;
                RenderPipelineManager.endCameraRendering += OnEnd;
                hooked = true;
            }
            Safe.Verbose("juice: camera kick");
        }

        private static void OnBegin(ScriptableRenderContext ctx, Camera cam)
        {
            try
            {
                if (Rt.Dead || Safe.Off("Juice.Cam") || cam != GameManager.Camera) return;
                float now = Time.unscaledTime;
                var pos = Vector3.zero; var euler = Vector3.zero;
                for (int i = nKicks - 1; i >= 0; i--) // swap-remove decayed kicks, sum the rest
                {
                    var k = kicks[i]; float t = now - k.T0;
                    // Swap-remove while walking backwards: the kick moved into slot i comes from a
                    // higher index that has already been summed, so every live kick counts exactly
                    // once.
                    if (t >= k.Snap + k.Settle) { kicks[i] = kicks[--nKicks]; continue; }
                    float pulse = JuiceMath.Pulse(t, k.Snap, k.Settle);
                    pos += k.Pos * pulse; euler += k.Euler * pulse;
                }
                // Returning before touching the transform leaves applied false, so OnEnd does
                // nothing on this last pass.
                if (nKicks == 0) { Unhook(); return; }
                var tr = cam.transform;
                // The pose is captured fresh each render, before the offset goes on, so the kick
                // adds to whatever the game set this frame and OnEnd hands back the game's pose,
                // not last frame's.
                savedPos = tr.position; savedRot = tr.rotation; applied = true;
                // savedRot * pos puts the offset in camera space, and post-multiplying the euler
                // rotation turns about the camera's own axes; for example, pos (0,0,-0.1) moves
                // the camera 0.1 back along its own view direction.
                tr.SetPositionAndRotation(savedPos + savedRot * pos, savedRot * Quaternion.Euler(euler));
            }
            catch (Exception e)
            {
                // When Safe.FailSoft returns true, every effect is stopped and the camera
                // restored.
                if (Safe.FailSoft("Juice.Cam", e)) Abort();
            }
        }

        private static void OnEnd(ScriptableRenderContext ctx, Camera cam)
        {
            if (!applied) return;
            // applied is cleared only when the main camera finishes, so end events from other
            // cameras leave the saved pose in place for it.
            try { if (cam != null && cam == GameManager.Camera) { applied = false; cam.transform.SetPositionAndRotation(savedPos, savedRot); } }
            catch (Exception e) { applied = false; Safe.FailSoft("Juice.Cam", e); }
        }

        private static void Unhook()
        {
            if (!hooked) return;
            RenderPipelineManager.beginCameraRendering -= OnBegin;
            RenderPipelineManager.endCameraRendering -= OnEnd;
            hooked = false;
        }

        // ---- Draws (OnGui on the mod) -------------------------------------------------------
        public static void OnGui()
        {
            var ev = Event.current;
            // OnGUI runs for several event types each frame; drawing only on Repaint draws the
            // flash once.
            if (ev == null || ev.type != EventType.Repaint) return;
            float fa = FlashPeak * JuiceMath.Pulse(Time.unscaledTime - flashAt, FlashSnap, FlashFade);
            // ScreenOn is checked here too, so turning the setting off ends a flash already in
            // progress.
            if (fa <= 0.002f || !ScreenOn) return;
            var prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, fa);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            // GUI.color is shared state; restoring it keeps other GUI drawing untinted.
            GUI.color = prev;
        }

        // ---- Player bone squash (LateUpdate; a new Squash replaces the player's previous one) ----
        private struct SquashEntry { public uint Id; public float T0, Dur, Wide, Tall; }
        private static readonly List<SquashEntry> squashes = new List<SquashEntry>();

        // delay postpones the start of the squash.
        public static void Squash(uint player, float wide, float tall, float dur, float delay = 0f)
        {
            if (Rt.Dead || Safe.Off("Juice.Late")) return;
            for (int i = squashes.Count - 1; i >= 0; i--) if (squashes[i].Id == player) squashes.RemoveAt(i);
            squashes.Add(new SquashEntry { Id = player, T0 = Time.unscaledTime + delay, Dur = dur, Wide = wide, Tall = tall });
        }

        // Current squash factors for a player, for callers that apply the scale themselves.
        public static bool Factors(uint player, out float wide, out float tall)
        {
            wide = tall = 1f;
            foreach (var s in squashes)
            {
                if (s.Id != player) continue;
                float t = Time.unscaledTime - s.T0;
                // A squash still in its delay reports false, so callers keep their own scale until
                // it starts.
                if (t < 0f) return false;
                wide = JuiceMath.Pop(t, s.Dur, s.Wide);
                tall = JuiceMath.Pop(t, s.Dur, s.Tall);
                return true;
            }
            return false;
        }

        // ---- Scale pop (LateUpdate, restores the original localScale when done) ----------
        private struct PopEntry { public Transform T; public Vector3 Base; public float T0, Dur, From; }
        private static readonly List<PopEntry> pops = new List<PopEntry>();
        public static void PopScale(Transform t, float from, float dur)
        {
            if (Rt.Dead || t == null || Safe.Off("Juice.Late")) return;
            pops.Add(new PopEntry { T = t, Base = t.localScale, T0 = Time.unscaledTime, Dur = dur, From = from });
        }

        // ---- Tilt ------------------------------------------------
        // Snap-and-settle rotation about a local axis, then back to the pre-tilt rotation.
        // Only the most recent tilt per transform tracks.
        private struct TiltEntry { public Transform T; public Quaternion Base; public Vector3 Axis; public float T0, Deg, Snap, Settle; }
        private static readonly List<TiltEntry> tilts = new List<TiltEntry>();
        public static void Tilt(Transform t, Vector3 localAxis, float deg, float snap, float settle)
        {
            if (Rt.Dead || t == null || Safe.Off("Juice.Late")) return;
            for (int i = tilts.Count - 1; i >= 0; i--)
                if (tilts[i].T == t) { t.localRotation = tilts[i].Base; tilts.RemoveAt(i); }
            tilts.Add(new TiltEntry { T = t, Base = t.localRotation, Axis = localAxis, T0 = Time.unscaledTime, Deg = deg, Snap = snap, Settle = settle });
        }

        // ---- Frame pass for the deferred bits (one hook, LateUpdate) --------------------
        public static void Late()
        {
            float now = Time.unscaledTime;
            for (int i = squashes.Count - 1; i >= 0; i--)
            {
                var s = squashes[i];
                var p = Game.PlayerByNetId(s.Id);
                var bones = p == null ? null : p.BonesParent;
                var mv = p == null ? null : p.Movement;
                // The entry is dropped without any scale write once the player or their bones are
                // gone.
                if (bones == null || mv == null) { squashes.RemoveAt(i); continue; }
                float t = now - s.T0;
                if (t < 0f) continue; // delayed: not yet started
                // The pop multiplies the game's effective character scale, so a scaled player
                // squashes around their own size.
                float baseScale = mv.GetEffectiveCharacterScale();
                bones.localScale = new Vector3(
                    baseScale * JuiceMath.Pop(t, s.Dur, s.Wide),
                    baseScale * JuiceMath.Pop(t, s.Dur, s.Tall),
                    baseScale * JuiceMath.Pop(t, s.Dur, s.Wide));
                if (t >= s.Dur) squashes.RemoveAt(i);
            }
            for (int i = pops.Count - 1; i >= 0; i--)
            {
                var pp = pops[i];
                if (pp.T == null) { pops.RemoveAt(i); continue; }
                float t = now - pp.T0;
                pp.T.localScale = pp.Base * JuiceMath.Pop(t, pp.Dur, pp.From);
                // The exact base scale is written on the final frame, so no curve residue stays on
                // the transform.
                if (t >= pp.Dur) { pp.T.localScale = pp.Base; pops.RemoveAt(i); }
            }
            for (int i = tilts.Count - 1; i >= 0; i--)
            {
                var tl = tilts[i];
                if (tl.T == null) { tilts.RemoveAt(i); continue; }
                float t = now - tl.T0;
                // The exact base rotation is written on the final frame.
                if (t >= tl.Snap + tl.Settle) { tl.T.localRotation = tl.Base; tilts.RemoveAt(i); continue; }
                tl.T.localRotation = tl.Base * Quaternion.AngleAxis(tl.Deg * JuiceMath.Pulse(t, tl.Snap, tl.Settle), tl.Axis);
            }
        }

        // Stop everything now: restore the camera if a kick is applied, put the bones back at
        // the player's effective scale, and restore popped scales and tilted rotations.
        public static void Abort()
        {
            try
            {
                flashAt = -10f;
                // Clearing the kicks first means a later OnBegin has nothing to apply.
                nKicks = 0;
                if (applied)
                {
                    var cam = GameManager.Camera;
                    if (cam != null) cam.transform.SetPositionAndRotation(savedPos, savedRot);
                    applied = false;
                }
                Unhook();
                foreach (var s in squashes)
                {
                    var p = Game.PlayerByNetId(s.Id);
                    if (p != null && p.BonesParent != null && p.Movement != null)
                        p.BonesParent.localScale = Vector3.one * p.Movement.GetEffectiveCharacterScale();
                }
                squashes.Clear();
                foreach (var p in pops) if (p.T != null) p.T.localScale = p.Base;
                pops.Clear();
                foreach (var tl in tilts) if (tl.T != null) tl.T.localRotation = tl.Base;
                tilts.Clear();
            }
            catch (Exception) { }
        }
    }
}
