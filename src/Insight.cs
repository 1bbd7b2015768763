/*
 * Slows the local swing charge and shows where the shot will land while the Insight item is worn.
 * Harmony patches end the effect when a swing is released, and they run the charge slowly while
 * Insight is active and for AfterEnd seconds after Ended records its end. Each Tick call drives
 * the worn monocle, refreshes the predicted trail and one of ten landing marks, and moves a second
 * camera that frames the marks into a render texture. OnGui then draws that texture and labels the
 * marks. The state they share is static: `slow` lives only for one `UpdateSwingNormalizedPower`
 * call, `marks` is written by Tick and read by Pip and DrawMarks, and `curIdx` is set by Pip and
 * read by DrawMarks.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace SBGItems
{
    /// <summary>
    /// A monocle that slows the swing charge while worn and shows where the
    /// shot will land, with a picture in picture of the landing marks.
    /// </summary>
    internal static class Insight
    {
        /// <summary>
        /// Once the swing is released, the worn Insight is used up and its trail goes.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerGolfer), nameof(PlayerGolfer.ReleaseSwingChargeInternal))]
        private static void Post_ReleaseSwingChargeInternal(PlayerGolfer __instance)
        {
            if (Rt.Dead) return;
            try
            {
                // Acts only for the local golfer, and only while IsSwinging still reads true after
                // the release.
                if (!Rt.GateOn || !__instance.isLocalPlayer || !__instance.IsSwinging) return;
                uint who = __instance.PlayerInfo.netId;
                // Without a worn Insight there is nothing to end, so the trail is left to Tick.
                if (Effects.Find(who, ModItem.Insight) == null) return;
                Effects.EndOwn(ModItem.Insight, who);
                trail.Hide();
            }
            catch (Exception e)
            {
                Safe.Fail("Insight.Post_ReleaseSwingChargeInternal", e);
            }
        }

        /// <summary>
        /// Tick drives this through `monocle.Tick()`, with Monocle as the builder for the worn
        /// object.
        /// </summary>
        private static readonly Worn monocle =
            new Worn(ModItem.Insight, Monocle);

        /// <summary>
        /// Places the lens from the head's measurements: d is twice ew, the lens sits 0.16 d to the
        /// side and 0.02 ahead of the face depth, and it is scaled to 0.26 d. For example, ew 0.1
        /// gives d 0.2, an offset of 0.032 and a scale of 0.052. It returns null when the head
        /// cannot be measured.
        /// </summary>
        private static GameObject Monocle(PlayerInfo p)
        {
            if (!Worn.HeadLocal(p, out var head, out float ew, out float hy, out float _, out float depth))
                return null;
            float d = 2f * ew;
            var where = new Vector3(d * 0.16f, hy, depth + 0.02f);
            var world = head.TransformPoint(where);
            Game.InsightSound(world);
            Game.Vfx(VfxType.BallHitClientSpottedEmission, world);
            return Worn.PutLocal("SBGItemsMonocle", "monocle", head, where, d * 0.26f);
        }

        /// <summary>
        /// Each end overwrites the player's entry, and nothing here removes entries.
        /// Pre_ChargeOwner reads it to keep the charge slow for AfterEnd seconds.
        /// </summary>
        public static void Ended(uint player) => endedAt[player] = Time.unscaledTime;


        /// <summary>
        /// Decides before each charge whether it runs slow: while Insight is worn
        /// and for a short time after it ends.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerGolfer), nameof(PlayerGolfer.UpdateSwingNormalizedPower))]
        private static void Pre_ChargeOwner(PlayerGolfer __instance)
        {
            // Cleared first, so a dead runtime or an exception leaves the charge at normal speed.
            slow = false;
            if (Rt.Dead) return;
            try
            {
                PlayerInfo info = __instance.PlayerInfo;
                if (!Rt.GateOn || info == null) return;
                float since;
                // For example, an end at unscaled time 10 keeps a charge at 11.5 slow (1.5 < 2),
                // but not one at 12.
                slow = Effects.IsActive(info.netId, ModItem.Insight) ||
                       (endedAt.TryGetValue(info.netId, out since) && Time.unscaledTime - since < AfterEnd);
            }
            catch (Exception e)
            {
                Safe.FailSoft("Insight.Pre_ChargeOwner", e);
            }
        }

        /// <summary>
        /// Drops the slow charge once ChargeOwner is done, however it ends.
        /// </summary>
        [HarmonyFinalizer]
        [HarmonyPatch(typeof(PlayerGolfer), nameof(PlayerGolfer.UpdateSwingNormalizedPower))]
        private static void Fin_ChargeOwner() => slow = false;

        /// <summary>
        /// Stretches the time since the charge began, so the meter fills at
        /// nine tenths of its usual speed.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerGolfer), nameof(PlayerGolfer.CaluclateSwingNormalizedCharge))]
        private static void Pre_CaluclateSwingNormalizedCharge(double swingPowerTimestamp, ref double currentTime)
        {
            if (Rt.Dead) return;
            try
            {
                // Only the elapsed part is scaled. With a start of 5.0 and a current time of 6.0
                // the game sees 5.9, so one second of charge counts as 0.9. `slow` is true only
                // inside UpdateSwingNormalizedPower, so other callers get unchanged charges.
                if (slow) currentTime = swingPowerTimestamp + (currentTime - swingPowerTimestamp) * ChargeRate;
            }
            catch (Exception e)
            {
                Safe.Fail("Insight.Pre_CaluclateSwingNormalizedCharge", e);
            }
        }


        private static readonly Trail trail = new Trail();
        const float ChargeRate = 0.9f;
        const float AfterEnd = 2f;

        static bool slow;
        static readonly Dictionary<uint, float> endedAt = new Dictionary<uint, float>();

        static int frame;

        public static void Tick()
        {
            // The monocle is ticked before the gating, so it updates even when no prediction is
            // shown.
            monocle.Tick();
            PlayerInfo p = GameManager.LocalPlayerInfo;
            // If any condition fails, the trail is hidden and the picture in picture is closed,
            // which also clears every mark.
            if (!Rt.GateOn || p == null || p.AsGolfer == null || !p.AsGolfer.IsAimingSwing || p.AsGolfer.IsSwinging ||
                !Effects.IsActive(p.netId, ModItem.Insight))
            { trail.Hide(); Pip(null, null); return; }

            var golfer = p.AsGolfer;
            float full = Draw.FullPower(golfer);

            // The full trail prediction is recomputed only every third call. curPower is the held
            // charge as a fraction of full power, or 1 when not charging, and the full > 0 check
            // avoids dividing by zero.
            if (++frame % 3 == 0)
            {
                float cur = golfer.IsChargingSwing ? golfer.SwingNormalizedPower : full;
                curPower = full > 0f ? cur / full : 1f;
                Draw.Predict(p, golfer.SwingPitch, cur, trail, Draw.InsightColor, 0.08f);
            }

            // Refreshes one mark per call in turn: slot k lands at (k + 1) tenths of full power,
            // so frame 23 fills slot 3 at 40%, and all ten are renewed over ten calls.
            int slot = frame % Marks;
            marks[slot] = Draw.LandingAt(p, golfer.SwingPitch, full * (slot + 1) / Marks);

            var land = trail.Landing ?? LastMark();
            Pip(land, p.transform.position);
        }

        static Vector3? LastMark()
        {
            // Scans from the strongest mark down, so the fallback is the farthest known landing.
            for (int i = Marks - 1; i >= 0; i--) if (marks[i] != null) return marks[i];
            return null;
        }

        /// <summary>
        /// Hides the trail and closes the picture in picture.
        /// </summary>
        public static void Abort()
        {
            trail.Hide();
            Pip(null, null);
        }

        // ------------------------------------------------------------------
        // Picture in picture
        //
        // Ten landing marks, one for each tenth of full power, framed by a
        // second camera.
        // ------------------------------------------------------------------

        const int Marks = 10;
        /// <summary>
        /// Portrait render texture size; OnGui keeps the same 324 by 576 aspect.
        /// </summary>
        const int PipW = 324, PipH = 576;

        static readonly Vector3?[] marks = new Vector3?[Marks];
        static float curPower = 1f;

        static Camera cam;
        static RenderTexture rt;
        static bool camOn;
        /// <summary>
        /// The marker the view is framed around.
        /// </summary>
        static int curIdx = Marks - 1;
        static GUIStyle markStyle;
        const int Fade = 3;

        /// <summary>
        /// Whether a marker lies within Fade levels of the one in view.
        /// </summary>
        static bool Near(int k, int cur) => Math.Abs(k - cur) <= Fade;

        static void Pip(Vector3? landing, Vector3? player)
        {
            // Closing keeps the camera and texture for reuse but clears the marks, so the next aim
            // does not frame old points.
            if (landing == null || player == null)
            {
                if (camOn && cam != null) cam.enabled = false;
                camOn = false;
                for (int i = 0; i < Marks; i++) marks[i] = null;
                return;
            }

            // The camera is built once, hidden and not saved, with the main camera's culling mask
            // when one exists. It stays disabled until its first framing is done.
            if (cam == null)
            {
                Camera main = Camera.main;
                rt = new RenderTexture(PipW, PipH, 24) { name = "SBGItemsInsightPip" };
                var go = new GameObject("SBGItemsInsightCam") { hideFlags = HideFlags.HideAndDontSave };
                cam = go.AddComponent<Camera>();
                cam.targetTexture = rt;
                cam.fieldOfView = 55f;
                cam.nearClipPlane = 0.3f;
                cam.farClipPlane = 1500f;
                if (main != null) cam.cullingMask = main.cullingMask;
                cam.enabled = false;
            }

            // From the player's side of the landing, looking at it.
            Vector3 flat = player.Value - landing.Value;
            flat.y = 0f;
            // When the player stands within 0.1 m of the landing horizontally, the direction is
            // degenerate, so a fixed back direction is used.
            Vector3 back = flat.sqrMagnitude < 0.01f ? Vector3.back : flat.normalized;

            // Frame around the marker nearest the hole, or else the one for the
            // power held.
            var hole = GolfHoleManager.MainHole;
            // The default index comes from the power held: curPower 0.47 rounds to 5, giving index
            // 4, the 50% mark. The clamp turns a power of 0 into index 0.
            int pipIdx = Mathf.Clamp(Mathf.RoundToInt(curPower * Marks) - 1, 0, Marks - 1);
            // When a hole exists, the mark nearest it overrides the default.
            if (hole != null)
            {
                float best = float.MaxValue;
                for (int i = 0; i < Marks; i++)
                {
                    if (marks[i] == null) continue;
                    float d = (marks[i].Value - hole.transform.position).sqrMagnitude;
                    if (d < best) { best = d; pipIdx = i; }
                }
            }
            curIdx = pipIdx;

            // Falls back to the trail landing if the chosen mark has not been filled yet.
            Vector3 box = marks[pipIdx] ?? landing.Value;
            Vector3 lo = box, hi = box;
            // Bounds only the marks within Fade indices of the chosen one; index 2 spans marks 0
            // to 5.
            for (int i = 0; i < Marks; i++)
            {
                if (marks[i] == null) continue;
                if (!Near(i, pipIdx)) continue;
                lo = Vector3.Min(lo, marks[i].Value);
                hi = Vector3.Max(hi, marks[i].Value);
            }
            Vector3 centre = (lo + hi) * 0.5f;

            // The camera sits behind the landing toward the player and above it, weighted 0.75
            // back to 0.66 up before normalizing.
            Vector3 offDir = (back * 0.75f + Vector3.up * 0.66f).normalized;
            var t = cam.transform;

            // Where the camera was last frame, to ease toward the new place.
            Vector3 fromPos = t.position;
            Quaternion fromRot = t.rotation;

            // Aim first, then pull back until the kept markers are in frame.
            float dist = 12f;
            t.rotation = Quaternion.LookRotation(-offDir);
            const int Pulls = 12;
            // Starts at 12 and grows by 1.2 per pull, so the twelfth try is about 89. If the marks
            // still do not fit, the last distance stays.
            for (int pull = 0; pull < Pulls; pull++)
            {
                t.position = centre + offDir * dist;
                bool all = true;
                for (int i = 0; i < Marks; i++)
                {
                    if (marks[i] == null || !Near(i, pipIdx)) continue;
                    if (!InFrame(marks[i].Value)) { all = false; break; }
                }
                if (all) break;
                dist *= 1.2f;
            }

            Vector3 endPos = t.position;
            // Eases toward the new pose: at 60 fps, 1 - exp(-0.1) moves about 9.5% of the way each
            // frame. When the view has just opened, it jumps straight there.
            if (camOn)
            {
                t.position = Vector3.Lerp(fromPos, endPos, 1f - Mathf.Exp(-6f * Time.deltaTime));
                t.rotation = Quaternion.Slerp(fromRot, t.rotation, 1f - Mathf.Exp(-6f * Time.deltaTime));
            }

            if (!camOn) { cam.enabled = true; camOn = true; }
        }

        static bool InFrame(Vector3 p)
        {
            Vector3 v = cam.WorldToViewportPoint(p);
            // A mark counts as framed only if it is in front of the camera and inside a 6% side
            // margin and an 8% top and bottom margin.
            return v.z > 0f && v.x > 0.06f && v.x < 0.94f && v.y > 0.08f && v.y < 0.92f;
        }

        // ------------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------------

        public static void OnGui()
        {
            if (!camOn || rt == null) return;
            // The view is 55% of the screen height, with its width from the texture aspect; a
            // 1080-pixel screen gives about 594 by 334, placed 1% from the left and 20% from the
            // top.
            float h = Screen.height * 0.55f;
            float w = h * PipW / PipH;
            Rect r = new Rect(Screen.width * 0.01f, Screen.height * 0.20f, w, h);
            GUI.color = new Color(0.30f, 0.76f, 0.91f);
            // A slightly larger tinted square behind the texture shows as a 3-pixel border.
            GUI.DrawTexture(new Rect(r.x - 3, r.y - 3, r.width + 6, r.height + 6), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.DrawTexture(r, rt, ScaleMode.StretchToFill, false);
            GUI.Label(new Rect(r.x + 6, r.y + 4, r.width, 24), "Insight");
            DrawMarks(r);
        }

        static void DrawMarks(Rect r)
        {
            if (cam == null) return;
            // GUI.skin is usable only during OnGUI, so the style is built on the first draw.
            if (markStyle == null)
            {
                markStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold,
                    fontSize = 13,
                };
            }

            for (int i = 0; i < Marks; i++)
            {
                if (marks[i] == null) continue;
                // Draws the same set of marks near curIdx that Pip framed.
                if (!Near(i, curIdx)) continue;
                Vector3 v = cam.WorldToViewportPoint(marks[i].Value);
                // A point behind the camera has its viewport coordinates mirrored before clamping.
                if (v.z <= 0f) { v.x = 1f - v.x; v.y = 1f - v.y; }

                bool onScreen = v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
                // Off-screen marks are pinned just inside the edge and faded to 0.45 alpha. The y
                // value is flipped because viewport y points up while GUI y points down.
                float x = r.x + Mathf.Clamp(v.x, 0.04f, 0.96f) * r.width;
                float y = r.y + (1f - Mathf.Clamp(v.y, 0.06f, 0.94f)) * r.height;

                // The last mark, at full power, is drawn in gold.
                Color col = i == Marks - 1 ? new Color(1f, 0.85f, 0.30f) : Color.white;
                col.a = onScreen ? 1f : 0.45f;
                // A dark 8-pixel square under the 6-pixel dot serves as its outline.
                GUI.color = new Color(0, 0, 0, col.a * 0.7f);
                GUI.DrawTexture(new Rect(x - 4f, y - 4f, 8f, 8f), Texture2D.whiteTexture);
                GUI.color = col;
                GUI.DrawTexture(new Rect(x - 3f, y - 3f, 6f, 6f), Texture2D.whiteTexture);
                // The label is a percentage: index 0 reads 10 and index 9 reads 100.
                GUI.Label(new Rect(x - 20f, y - 20f, 40f, 16f), ((i + 1) * Marks).ToString(), markStyle);
            }
            // Resets the tint so later GUI drawing is not coloured.
            GUI.color = Color.white;
        }
    }
}
