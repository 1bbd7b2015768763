using System;
using System.Collections.Generic;

namespace SBGItems
{
    // A claim that something failed is worth less than the game running. Every failure is logged with its count;
    // three at one call site and the whole mod goes idle while the game keeps running.
    internal static class Safe
    {
        const int KillAfter = 3;
        static readonly Dictionary<string, int> strikes = new Dictionary<string, int>();
        public static void Fail(string site, Exception e)
        {
            // Counting and logging must never throw back into the patched game code.
            try
            {
                // A site not seen yet reads 0, so its first failure counts as 1.
                strikes.TryGetValue(site, out int n);
                strikes[site] = ++n;
                Rt.Log.LogError($"SBGItems {site} failed ({n}x): {e.GetType().Name}: {e.Message}");
                // From the third failure on Kill is called, and it acts only once.
                if (n >= KillAfter) Rt.Kill($"{site} failed {n} times");
            }
            catch { }
        }

        // Display call sites that failed three times are switched off for the rest of the session.
        static readonly HashSet<string> off = new HashSet<string>();
        public static bool Off(string site) => off.Contains(site);

        // Only for display: a failure here can't spoil the round, so it takes the effect down and keeps the mod up.
        // True the one time the site is switched off.
        public static bool FailSoft(string site, Exception e)
        {
            try
            {
                // Fail and FailSoft share one count per site name.
                strikes.TryGetValue(site, out int n);
                strikes[site] = ++n;
                Rt.Log.LogError($"SBGItems {site} failed ({n}x): {e.GetType().Name}: {e.Message}");
                // HashSet.Add is false once the site is already off, so only the first switch-off
                // returns true. Later failures are still logged.
                if (n >= KillAfter && off.Add(site))
                {
                    Rt.Log.LogError($"SBGItems {site} is display only: switched off, the rest of the mod keeps running");
                    return true;
                }
            }
            catch { }
            return false;
        }

        public static void Run(string site, Action a)
        {
            // Does nothing once the mod is idle.
            if (Rt.Dead) return;
            try { a(); }
            catch (Exception e) { Fail(site, e); }
        }

        public static void Verbose(string m)
        {
            try { if (Cfg.Verbose.Value) Rt.Log.LogInfo(m); }
            catch { }
        }
    }
}
