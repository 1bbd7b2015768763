namespace SBGItems;

/// <summary>Pure logic for the shrink item: the ease toward the target size and the shrink timer,
/// kept free of Unity and game state so they are unit-testable.</summary>
public static class BrianJrLogic
{
    /// <summary>Seconds a size change takes to cover the full gap, losing or getting it.</summary>
    public const float FadeSeconds = 0.4f;

    /// <summary>The multiplier the gate applies while the shrink is on.</summary>
    public static float Factor(bool active, float factor) => active ? factor : 1f;

    /// <summary>How fast the avatar is driven toward the current target, per second, for a given fade time.</summary>
    public static float Rate(float scale) => System.Math.Abs(1f - scale) / FadeSeconds;

    /// <summary>The next scale of the avatar: current moves toward target at rate per second,
    /// snapping to target rather than overshooting once it is close enough.</summary>
    public static float Step(float current, float target, float dt, float rate)
    {
        float gap = target - current;
        // A negative dt gives no step. Snapping when the gap fits the budget means it never
        // overshoots: 1 toward 0.5 at rate 1.25 with dt 0.1 gives 0.875.
        float budget = System.Math.Max(0f, rate * dt);
        return System.Math.Abs(gap) <= budget ? target : current + System.Math.Sign(gap) * budget;
    }

    /// <summary>Seconds left on an effect that started at t0, given how long it lasts.</summary>
    public static float Remaining(double t0, float duration, double now) => (float)System.Math.Max(0d, t0 + duration - now);

    /// <summary>True when the shrink should end for good: knocked out, respawning, or already giant.</summary>
    public static bool ShouldEnd(bool knockedOut, bool respawning, bool giant) => knockedOut || respawning || giant;
}
