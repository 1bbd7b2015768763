using System;
using System.Collections.Generic;

namespace SBGItems;

/// <summary>Pure sizing logic for the fitted headset, kept separate from Unity so
/// it is unit-testable: the ear placement, the face front and the cups from the
/// avatar's own mesh.</summary>
public static class HeadsetFit
{
    /// <summary>Where the ear pads sit: half width ex, lowered below cy by 0.13 of ey, at depth cz.</summary>
    public static void Ears(float cy, float cz, float ex, float ey, out float half, out float y, out float z)
    {
        half = ex;
        y = cy - 0.13f * ey;
        z = cz;
    }

    /// <summary>How far in front of the head the pads' faces are.</summary>
    public static float FaceFront(float cz, float ez) => cz + ez;

    /// <summary>The cups from the avatar's own head mesh: the outer side points (at least 85% of
    /// the widest) give the cup centre in y and z, and inner is the smallest side distance above
    /// 0.05 within reach of that centre. False when the mesh gives nothing usable.</summary>
    public static bool Cups(IList<float> x, IList<float> y, IList<float> z, out float inner, out float cupY, out float cupZ)
    {
        inner = cupY = cupZ = 0f;
        int n = x.Count;
        if (n == 0 || y.Count != n || z.Count != n) return false;
        float bulge = 0f;
        // bulge is the widest |x|. If every x is 0, there is no cup.
        for (int i = 0; i < n; i++) if (Math.Abs(x[i]) > bulge) bulge = Math.Abs(x[i]);
        if (bulge <= 0f) return false;
        float cupYMin = float.MaxValue, cupYMax = float.MinValue, cupZMin = float.MaxValue, cupZMax = float.MinValue;
        for (int i = 0; i < n; i++)
        {
            // With bulge 0.2, only points at |x| >= 0.17 shape the cup. The widest point always
            // qualifies.
            if (Math.Abs(x[i]) < 0.85f * bulge) continue;
            if (y[i] < cupYMin) cupYMin = y[i];
            if (y[i] > cupYMax) cupYMax = y[i];
            if (z[i] < cupZMin) cupZMin = z[i];
            if (z[i] > cupZMax) cupZMax = z[i];
        }
        // The cup centre is the middle of those points' y and z extent.
        cupY = (cupYMin + cupYMax) / 2f;
        cupZ = (cupZMin + cupZMax) / 2f;
        // The search radius is 1.2 times half the cup's height.
        float reach = 1.2f * (cupYMax - cupYMin) / 2f;
        float best = float.MaxValue;
        for (int i = 0; i < n; i++)
        {
            float ax = Math.Abs(x[i]);
            float dy = y[i] - cupY, dz = z[i] - cupZ;
            // Points within 0.05 of the midline are ignored.
            if (ax < 0.05f) continue;
            if (dy * dy + dz * dz > reach * reach) continue;
            if (ax < best) best = ax;
        }
        // best >= bulge means no inner surface was found, only the outer cup.
        if (best == float.MaxValue || best >= bulge) return false;
        inner = best;
        return true;
    }

    /// <summary>How big to draw the headset so its ear bottoms reach past the avatar's
    /// ears by a clearance, given where the cup mids sit inside the mesh.</summary>
    public static float Scale(float inner, float earHalf, float clearance)
        => inner > 1e-4f ? (earHalf + clearance) / inner : 0f;
}
