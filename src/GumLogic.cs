using System;
using System.Collections.Generic;

namespace SBGItems;

/// <summary>Pure logic for the chewing gum, kept apart from Unity so it is unit-testable.</summary>
public static class GumLogic
{
    /// <summary>How many hits the stuck gum takes before it lets go.</summary>
    public const int Catches = 2;

    /// <summary>How much the homing target must lie along the throw direction: a 120 degree cone.</summary>
    public const float FrontCos = 0.5f;

    /// <summary>Farthest a target can be and still be homed on.</summary>
    public const float HomingRange = 60f;

    /// <summary>The indices of the candidates ordered by distance, ties by index, cut to the first left.</summary>
    public static List<int> Nearest(IReadOnlyList<float> dist, int left)
    {
        var order = new List<int>(dist.Count);
        for (int i = 0; i < dist.Count; i++) order.Add(i);
        // List.Sort is unstable, so ties are broken by index to keep the order the same on every
        // machine.
        order.Sort((a, b) => dist[a] == dist[b] ? a.CompareTo(b) : dist[a].CompareTo(dist[b]));
        // A negative left counts as 0 and gives an empty list.
        if (order.Count > Math.Max(0, left)) order.RemoveRange(Math.Max(0, left), order.Count - Math.Max(0, left));
        return order;
    }

    /// <summary>Horizontal: dir is the throw direction, px/pz are the candidates' offsets from the thrower.
    /// The nearest candidate that is not excluded, within HomingRange and inside the cone around dir, wins.
    /// Nothing in front gives -1.</summary>
    public static int HomingTarget(float dirX, float dirZ, IReadOnlyList<float> px, IReadOnlyList<float> pz, IReadOnlyList<bool> excluded)
    {
        float d = (float)Math.Sqrt(dirX * dirX + dirZ * dirZ);
        // A throw with no horizontal direction homes on nothing.
        if (d < 0.0001f) return -1;
        dirX /= d; dirZ /= d;
        int best = -1;
        float bestDist = float.MaxValue;
        for (int i = 0; i < px.Count; i++)
        {
            if (excluded[i]) continue;
            float dist = (float)Math.Sqrt(px[i] * px[i] + pz[i] * pz[i]);
            // A candidate on the thrower's spot is skipped, which also avoids dividing by zero.
            if (dist > HomingRange || dist < 0.0001f) continue;
            // Cosine between the offset and dir. Offset (1,1) with dir (1,0) gives 0.707 and
            // passes, while (0,1) gives 0 and fails.
            if ((px[i] * dirX + pz[i] * dirZ) / dist < FrontCos) continue;
            // Strict less-than, so on equal distance the lower index wins.
            if (dist < bestDist) { bestDist = dist; best = i; }
        }
        return best;
    }
}
