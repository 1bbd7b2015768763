namespace SBGItems;

/// <summary>
/// The skateboard item's numbers: how a boarded ball is launched, how it bounces off walls,
/// and when a held button counts as a bail.
/// </summary>
public static class SkateLogic
{
    public const float BoardMinSpeed = 10f;    // m/s the ball is launched with, at the least
    public const float BoardSpeedGain = 1.25f; // times the speed the ball was going when launched
    public const float BoardUp = 2.5f;         // m/s the launch throws the ball into the air with
    public const float BoardMaxSpeed = 45f;    // and never faster than this
    public const float BoardDanger = 6f;
    public const float BoardBounce = 0.35f;    // of the speed into a wall the ball keeps
    public const float BoardSlide = 0.7f;      // of the speed along a wall the ball keeps
    public const float BoardLife = 4f;
    public const float BoardReach = 0.9f;

    /// <summary>Pressing is a fresh press rather than holding one in, and a fresh press means a fresh shot.</summary>
    public static bool FreshPress(float before, float now) => before <= 0.5f && now > 0.5f;

    /// <summary>The gain for going downhill (alongRoll not negative), else the gain for going uphill.</summary>
    public static float SlopeGain(float alongRoll, float down, float up) => alongRoll >= 0f ? down : up;

    public const float BailHold = 0.3f;

    /// <summary>
    /// The bail needs the button to be held for at least BailHold, 0.3 s, after the press.
    /// </summary>
    public static bool Bails(bool held, float pressAt, float now) => held && now - pressAt >= BailHold;

    /// <summary>The launch velocity: where the ball had been going (else where the player faces), at its speed times BoardSpeedGain, kept between BoardMinSpeed and BoardMaxSpeed, with BoardUp upwards.</summary>
    public static void Launch(float vx, float vz, float fx, float fz, out float ox, out float oy, out float oz)
    {
        Sling.EntryDir(vx, vz, fx, fz, out var x, out var z);
        // A ball at 20 m/s launches at 25 m/s. A ball at rest gets 10 m/s in the facing direction.
        // At 40 m/s the result would be 50 and is capped at 45.
        float speed = System.Math.Min(BoardMaxSpeed, System.Math.Max(BoardMinSpeed, (float)System.Math.Sqrt(vx * vx + vz * vz) * BoardSpeedGain));
        ox = x * speed;
        oy = BoardUp;
        oz = z * speed;
    }

    /// <summary>One bounce off a wall: the speed into it is reflected and scaled by BoardBounce, the speed along it is scaled by BoardSlide.</summary>
    public static void Bounce(ref float vx, ref float vy, ref float vz, float nx, float ny, float nz)
    {
        float into = vx * nx + vy * ny + vz * nz;
        // A zero or positive dot means the ball is moving away from or along the wall, so it is
        // left unchanged. The normal must be unit length for the into/along split to hold.
        if (into >= 0f) return;
        float ax = vx - into * nx, ay = vy - into * ny, az = vz - into * nz;   // the speed along the wall, before it is scrubbed
        // For example, v (4, 0, -10) against normal (0, 0, 1) gives an into of -10 and comes out
        // as (2.8, 0, 3.5).
        vx = ax * BoardSlide - into * BoardBounce * nx;
        vy = ay * BoardSlide - into * BoardBounce * ny;
        vz = az * BoardSlide - into * BoardBounce * nz;
    }

    /// <summary>How far a point is from a segment.</summary>
    public static float SegmentDistance(float px, float py, float pz, float ax, float ay, float az, float bx, float by, float bz)
    {
        float dx = bx - ax, dy = by - ay, dz = bz - az;
        float dd = dx * dx + dy * dy + dz * dz;
        // A segment shorter than 1e-4 counts as the point a, which avoids dividing by nearly zero.
        // f is clamped so the nearest point stays on the segment.
        float f = dd < 1e-8f ? 0f : System.Math.Max(0f, System.Math.Min(1f, ((px - ax) * dx + (py - ay) * dy + (pz - az) * dz) / dd));
        float cx = px - ax - f * dx, cy = py - ay - f * dy, cz = pz - az - f * dz;
        return (float)System.Math.Sqrt(cx * cx + cy * cy + cz * cz);
    }

    /// <summary>How fast a shot is going after taking a push: a kick up to but no further than the cruise, and unchanged once a shot is already going at least that fast.</summary>
    public static float AfterPush(float forward, float kick, float cruise) => forward >= cruise ? forward : System.Math.Min(forward + kick, cruise);
}
