using System;
using HarmonyLib;
using UnityEngine;

namespace SBGItems
{
    /// <summary>
    /// Headphones that shield the local golfer from a knockout until the shield breaks.
    /// </summary>
    internal static class Headphones
    {
        public static ShieldLogic Shield;

        /// <summary>
        /// Refuses the knockout while the shield holds. A verdict that breaks the
        /// shield also ends the effect and plays the break.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PlayerMovement), nameof(PlayerMovement.CanBeKnockedOutBy))]
        private static void Post_CanBeKnockedOutBy(PlayerMovement __instance, ref bool __result,
            bool suppressKnockoutImmunity)
        {
            // Once Rt.Dead is set the patch does nothing and the game's own verdict stands.
            if (Rt.Dead) return;
            try
            {
                // Only a knockout that would otherwise happen to the local golfer is refused, and
                // never when the caller suppresses knockout immunity.
                if (!__result || suppressKnockoutImmunity || !Rt.GateOn ||
                    !__instance.isLocalPlayer) return;

                double now = Time.timeAsDouble;
                float grace = Rt.N(Num.HeadphonesGrace);
                // The shield's verdict depends on the grace time and on whether the golfer is
                // already knocked out or recovering.
                var v = Shield.OnKnockout(now, grace, __instance.IsKnockedOutOrRecovering);
                if (v == ShieldLogic.Verdict.Allow) return;

                // Every verdict other than Allow refuses the knockout, including the one that
                // breaks the shield.
                __result = false;
                if (v == ShieldLogic.Verdict.Break) Break(__instance);
            }
            catch (Exception e)
            {
                Safe.Fail("Headphones.Post_CanBeKnockedOutBy", e);
            }
        }

        /// <summary>
        /// A blown airhorn the shield handles is skipped. If it takes the shield
        /// down, the shield breaks here.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(PlayerInfo), nameof(PlayerInfo.RpcInformOfBlownAirhorn))]
        private static bool Pre_RpcInformOfBlownAirhorn(PlayerInfo __instance)
        {
            if (Rt.Dead) return true;
            try
            {
                if (!Rt.GateOn || !__instance.isLocalPlayer) return true;

                double now = Time.timeAsDouble;
                // The setting is numeric and read as a switch: above 0.5 means an airhorn uses up
                // the shield.
                bool consumes = Rt.N(Num.HeadphonesAirhornConsumes) > 0.5f;
                if (!Shield.OnAirhorn(now, consumes)) return true;

                // The airhorn was handled; if it took the shield down, the break plays now.
                if (!Shield.Up) Break(__instance.Movement);

                // Returning false skips the original airhorn handler for the local golfer.
                return false;
            }
            catch (Exception e)
            {
                Safe.Fail("Headphones.Pre_RpcInformOfBlownAirhorn", e);
                // On failure the original handler still runs.
                return true;
            }
        }

        private static void Break(PlayerMovement m)
        {
            Effects.EndOwn(ModItem.Headphones, m.netId);
            Game.BlockedFx(m);
            Game.ShieldBreakSound(m.transform.position);
            // The head effect is skipped when there is no PlayerInfo or head bone.
            if (m.PlayerInfo != null && m.PlayerInfo.HeadBone != null)
                Game.Vfx(VfxType.BarrelShotFullyChargedEmission, m.PlayerInfo.HeadBone.position);
        }

        public static void Tick() => worn.Tick();


        /// <summary>
        /// The headset, seated on the golfer's head.
        /// </summary>
        private static readonly Worn worn =
            new Worn(ModItem.Headphones, Build);

        private static GameObject Build(PlayerInfo p)
        {
            // With no head measurements or mesh, no headset is built.
            if (!Worn.HeadLocal(p, out var head, out float ew, out float hy, out float fore, out float _))
                return null;
            if (!Looks.Cups("headphones", out float mesh, out float mhy, out float mfore)) return null;

            float s = HeadsetFit.Scale(mesh, ew, 0.012f);
            // Mesh offsets are scaled by s before they are subtracted, so the scaled mesh lands at
            // ear height hy and forward offset fore.
            float dy = hy - mhy * s;
            float dz = fore - mfore * s;
            var o = Worn.PutLocal("SBGItemsHeadset", "headphones", head, new Vector3(0, dy, dz), s);

            var world = head.TransformPoint(new Vector3(0, hy, fore));
            Game.HeadsetOnSound(world);
            Game.Vfx(VfxType.BallHitClientSpottedEmission, world);
            Safe.Verbose("headset on " + p.netId + ": ears " + ew.ToString("0.000") + " at y " + hy.ToString("0.000") +
                ", scale " + s.ToString("0.000"));
            return o;
        }
    }
}
