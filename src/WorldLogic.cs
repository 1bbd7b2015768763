using System.Collections.Generic;
using System;

namespace SBGItems;

/// <summary>
/// The rules of a timed world Item: how long it lasts, when it may start, why it ends, and
/// what becomes of the balls it froze.
/// </summary>
public static class WorldLogic
{
    public const float ClientGrace = 1f;          // s the effect announced to clients outlasts the host's own run

    // The match's state values that count as a hole being played.
    public const int TeeOff = 2, Ongoing = 3, CountingDownToEnd = 4, Overtime = 5;

    /// <summary>
    /// Configured 4 with 3 holes played gives 5.5 s. Configured 5 with 12 holes gives 11 and is
    /// capped at MaxSeconds. A negative hole count counts as zero.
    /// </summary>
    public const float PerHole = 0.5f;            // s added for each hole played
    public const float MaxSeconds = 10f;          // never longer than this

    /// <summary>
    /// The configured time is held within 3 to 5 seconds: 2 becomes 3 and 7 becomes 5.
    /// </summary>
    public static float Clamp(float seconds) => seconds < 3f ? 3f : (seconds > 5f ? 5f : seconds);

    /// <summary>The time the Item's effects announce to every client, longer than its own run so a client's copy is still running when it phases in partway through.</summary>
    public static float FxDuration(float configured) => Clamp(configured) + ClientGrace;

    /// <summary>The configured time plus half a second a hole played, never more than MaxSeconds.</summary>
    public static float Seconds(float configured, int holesPlayed) => Math.Min(MaxSeconds, Clamp(configured) + PerHole * System.Math.Max(0, holesPlayed));

    /// <summary>
    /// The host ends ClientGrace earlier. With t0 10 and fxDuration 5, the host ends at 14 and a
    /// client at 15.
    /// </summary>
    public static double EndAt(double t0, float fxDuration, bool host) => t0 + fxDuration - (host ? ClientGrace : 0);

    public static bool HoleLive(int matchState) => matchState >= TeeOff && matchState <= Overtime;

    public static bool CanStart(bool active, bool holeLive, bool userPresent, bool userDown) => !active && holeLive && userPresent && !userDown;

    /// <summary>Why a world Item's run ends between polls, or None while it goes on.</summary>
    public static WorldEnd EndReason(double now, double endAt, bool userPresent, bool userDown, bool sameHole, bool holeLive, bool gateOn, bool dead)
    {
        // The order decides which reason wins when several hold. Dead is first and expiry last, so
        // any other cause is reported ahead of the time running out.
        if (dead) return WorldEnd.Dead;
        if (!gateOn) return WorldEnd.GateOff;
        if (!sameHole || !holeLive) return WorldEnd.HoleEnded;
        if (!userPresent) return WorldEnd.UserGone;
        if (userDown) return WorldEnd.UserKnockedOut;
        // The run counts as Expired once now reaches endAt.
        return now < endAt ? WorldEnd.None : WorldEnd.Expired;
    }

    /// <summary>Whether hits recorded during the run are replayed when it ends this way.</summary>
    public static bool ReplayHits(WorldEnd why) => why != WorldEnd.HoleEnded && why != WorldEnd.Dead && why != WorldEnd.Disconnected && why != WorldEnd.Failed;

    /// <summary>A ball with a recorded hit is replayed when the ending allows it; every other ball is restored.</summary>
    public static BallAction ActionFor(bool hasHit, WorldEnd why) => hasHit && ReplayHits(why) ? BallAction.Replay : BallAction.Restore;

    /// <summary>The state to freeze into from `current`, or -1 when it should be left as it is.</summary>
    public static int FreezeFor(int current) => current == 0 ? 2 : -1;

    public static bool HasIceBlock(bool respawning, bool inCartSeat, bool visible) => !respawning && !inCartSeat && visible;

    public static bool ShouldThaw(int current) => current != 0;

    /// <summary>Runs the action on every item; a failure is handed to onFail and does not stop the rest.</summary>
    public static void RunAll<T>(IEnumerable<T> items, Action<T> action, Action<T, Exception> onFail)
    {
        foreach (var item in items)
        {
            try
            {
                action(item);
            }
            catch (Exception e)
            {
                // onFail is wrapped as well, so a throwing handler cannot stop the loop over the
                // remaining items.
                try
                {
                    onFail(item, e);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
