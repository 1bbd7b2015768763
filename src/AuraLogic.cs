namespace SBGItems;

/// <summary>Pure range logic for item auras, kept separate so it is unit-testable.</summary>
public static class AuraLogic
{
    /// <summary>True while an effect that started at t0 is still on, given the delay before it starts and how long it lasts.</summary>
    public static bool Active(double t0, double now, float delay, float duration)
    {
        // Age counts from the end of the delay. With t0 10, delay 1 and duration 3 the effect is
        // on from 11 to 14, both ends included.
        double age = now - t0 - delay;
        return age >= 0d && age <= duration;
    }

    /// <summary>
    /// Compares squares to avoid a square root. A point exactly on the radius counts as inside.
    /// </summary>
    public static bool InRange(float dx, float dy, float dz, float radius)
        => dx * dx + dy * dy + dz * dz <= radius * radius;
}
