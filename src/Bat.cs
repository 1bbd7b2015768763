/*
 * Patches the shared swing entry point so item behaviours can intercept player hits before the
 * game applies them. Each hit's arguments are packed into an immutable SwingHit and offered to the
 * callbacks in array order. The first callback that returns true claims the hit, and the game's
 * own hit is skipped. If no callback claims it, Gum.OnSwing may rewrite the homing target by
 * reference, and the hit then goes ahead.
 */
using System;
using UnityEngine;

namespace SBGItems {
    /// <summary>
    /// Immutable snapshot of one swing's arguments, kept so that the same hit can be replayed later
    /// through Game.ReplaySwing.
    /// </summary>
    internal readonly struct SwingHit {
        public readonly Hittable Target;
        public readonly PlayerGolfer Hitter;
        public readonly Vector3 LocalHitPosition;
        public readonly Vector3 LocalOrigin;
        public readonly Vector3 WorldDirection;
        public readonly bool IsPutt;
        /// <summary>
        /// Power as it was on entry. A callback that changes power by reference does not change
        /// this copy.
        /// </summary>
        public readonly float Power;
        public readonly float SideSpin;
        public readonly SwingType SwingType;
        /// <summary>
        /// Homing target as it was on entry, before Gum.OnSwing gets the chance to replace it.
        /// </summary>
        public readonly Hittable Homing;

        public SwingHit(Hittable target, Vector3 localHitPosition, Vector3 localOrigin,
                        Vector3 worldDirection, bool isPutt, float power, float sideSpin,
                        SwingType swingType, PlayerGolfer hitter, Hittable homing) {
            Target = target;
            LocalHitPosition = localHitPosition;
            LocalOrigin = localOrigin;
            WorldDirection = worldDirection;
            IsPutt = isPutt;
            Power = power;
            SideSpin = sideSpin;
            SwingType = swingType;
            Hitter = hitter;
            Homing = homing;
        }
    }

    internal static class SwingPatch {
        /// Player-struck hits route through Hittable.HitWithGolfSwingInternal (every hit funnels here).
        /// Each item tries to claim; if none claims, Gum applies its automatic HomingComponent homing.
        private static bool Pre_HitWithGolfSwingInternal(Hittable __instance,
            Vector3 localHitPosition, Vector3 localOrigin, Vector3 worldDirection,
            bool isPutt, ref float power, float sideSpin, SwingType swingType,
            PlayerGolfer hitter, ref Hittable homingTargetHittable, bool calledLocally) {
            // This check sits outside the try, so a dead runtime lets the hit through untouched.
            if (Rt.Dead) return true;
            try {
                // One gate for every hit: an item that is inactive must not keep transforming swings.
                if (!Rt.GateOn) return true;
                // Built before any callback runs. If TheWorld adjusts power without claiming the
                // hit, BrianJr still receives the original power in hit and the adjusted value in
                // power.
                SwingHit hit = new SwingHit(__instance, localHitPosition, localOrigin,
                    worldDirection, isPutt, power, sideSpin, swingType, hitter, homingTargetHittable);
                // Order matters. A true return stops the loop, skips Gum and makes the method
                // return false, so the game's hit does not run.
                foreach (SwingCallback cb in callbacks)
                    if (cb(__instance, hitter, hit, ref power)) return false;
                Gum.OnSwing(__instance, hitter, worldDirection, ref homingTargetHittable);
            } catch (Exception e) { Safe.Fail("SwingPatch.Pre_HitWithGolfSwingInternal", e); }
            // True lets the game apply the hit. Exceptions are logged and also end here, so a
            // failing item never blocks a swing.
            return true;
        }

        /// <summary>
        /// TheWorld is asked first. It returns false after freeing a struck held item, so BrianJr
        /// still sees that hit.
        /// </summary>
        private static readonly SwingCallback[] callbacks = {
            new SwingCallback(TheWorld.OnSwing),
            new SwingCallback(BrianJr.OnSwing),
        };
    }
}
