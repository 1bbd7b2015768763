using System;

namespace SBGItems;

/// <summary>Easing maths for the screen bumps and pulses, kept free of Unity and game
/// state so the smoothness is unit-testable point by point.</summary>
public static class JuiceMath
{
    /// <summary>A pulse that starts and ends at zero: eased up to peak over snap
    /// seconds, eased down over settle, nothing after.</summary>
    public static float Pulse(float t, float snap, float settle)
    {
        if (t <= 0f) return 0f;
        if (t < snap)
        {
            // Ease-out that reaches 1 with zero slope: u 0.5 gives 0.75. The 1e-4 floor avoids
            // dividing by zero.
            float u = t / Math.Max(1e-4f, snap);
            return u * (2f - u);
        }
        float v = (t - snap) / Math.Max(1e-4f, settle);
        if (v >= 1f) return 0f;
        // Eases out to 0: v 0.5 gives 0.25.
        return (1f - v) * (1f - v);
    }

    /// <summary>A jelly scale: from at t=0, back to 1 by t=dur. Exp decay times a
    /// fading cosine around 1.</summary>
    public static float Pop(float t, float dur, float from)
    {
        if (t >= dur) return 1f;
        float u = Math.Max(0f, t) / Math.Max(1e-4f, dur);
        // At u=0 this gives from. The (1 - u) term makes it exactly 1 at dur. from 1.3 at u=1/3
        // gives about 0.926.
        return 1f + (from - 1f) * (float)(Math.Exp(-3d * u) * (1d - u) * Math.Cos(3f * Math.PI * u));
    }
}
