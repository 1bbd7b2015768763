/*
 * Holds the mod's identity constants and the shared runtime state the other classes read: the
 * logger, gate flags and reasons, a table of tuning numbers, and the Dead switch.
 */
using BepInEx.Logging;

namespace SBGItems
{
    // Everything the patches read. Set once in Awake, before any patch runs.
    internal static class Rt
    {
        public const string Guid = "galverel.sbgitems";
        public const string Name = "SBGItems";
        public const string Version = "0.14.2";
        public const string GameVersion = "Super Battle Golf 1.4.1-823";
        public static string Tag = Version + "+nohash";
        public static ManualLogSource Log;
        public static GateReason Reason = GateReason.MemberMissing;
        public static string ReasonDetail = "";
        public static bool GateOn;
        public static GateReason ClientReason = GateReason.HostSaysOff;
        public static float ClientSince;             // Time.time of the last opinion
        /// <summary>
        /// Indexed by the Num enum through N.
        /// </summary>
        public static float[] Nums = new float[27];

        public static float N(Num n) => Nums[(int)n];

        public static bool Dead;
        public static void Kill(string why)
        {
            // Kill acts once, and later calls return without logging; Safe.Run and the patches
            // check Dead to skip their work.
            if (Dead) return;
            Dead = true;
            Log.LogError("SBGItems is idle, the game stays vanilla: " + why);
        }
    }
}
