namespace SBGItems;

/// <summary>
/// At most one Shield is carried, and a knockout while it is up breaks it instead.
/// Raising it again while it is still up has the same effect as raising it once.
///
/// Timing is host-time doubles end to end. The grace swallows knockouts a short time after
/// the break so the act of breaking it does not itself count as one.
/// </summary>
public struct ShieldLogic
{
    public bool Up;       // raised and not yet broken
    double? brokeAt;      // host-time clock, for the grace below; none before the first break

    /// <summary>This Item raised, or raised again to the same effect.</summary>
    public void Raise()
    {
        Up = true;
        // Negative infinity makes now - brokeAt infinite, so after a raise the grace blocks
        // nothing until the next break.
        brokeAt = System.Double.NegativeInfinity;
    }

    /// <summary>Takes the shield down without breaking it.</summary>
    public void Clear() => Up = false;

    public enum Verdict { Allow, Block, Break }

    /// <summary>What a knockout becomes while this is up. Past an actually-knocked-out player this is Allow no matter what.</summary>
    public Verdict OnKnockout(double now, float grace, bool alreadyKnockedOut)
    {
        // This is checked before Up, so a player who is already knocked out never spends the
        // shield.
        if (alreadyKnockedOut) return Verdict.Allow;
        if (Up) { Up = false; brokeAt = now; return Verdict.Break; }
        // Within grace after a break, knockouts are blocked even though the shield is gone.
        return now - brokeAt < grace ? Verdict.Block : Verdict.Allow;
    }

    /// <summary>The Airhorn while it is up: the shield is consumed when `consumes`. Returns whether there was one up.</summary>
    public bool OnAirhorn(double now, bool consumes)
    {
        if (!Up) return false;
        // A consuming horn starts the same grace window as a break.
        if (consumes) { Up = false; brokeAt = now; }
        return true;
    }
}
