namespace SBGItems;

/// <summary>
/// A club with this on it winds up instead of swinging. While the button is down the ball
/// is carried a little along its direction; it is thrown once the stretch is covered or the
/// hold has lasted MaxSeconds. Being blocked aborts the windup.
/// </summary>
public struct Sling
{
    public const float MinSpeed = 4f;      // never carries slower than this
    public const float MinGive = 0.2f;     // the least share of the carry the sling keeps
    public const float MaxSeconds = 5f;    // a hold is never longer than this

    public bool Active;

    double t0;
    float dx, dz;              // throw direction: where the ball had been going, else where the player faces
    float speed;               // m/s, from how fast the ball was going when this started
    float u;                   // how far through the stretch the cart is, 0..1

    /// <summary>Which way the ball had been going, else which way the player is facing.</summary>
    public static void EntryDir(float vx, float vz, float fx, float fz, out float x, out float z)
    {
        // Below 0.1 m/s the ball counts as at rest, so slight drift does not set the direction and
        // the facing is used instead.
        float len = (float)System.Math.Sqrt(vx * vx + vz * vz);
        if (len > 0.1f) { x = vx / len; z = vz / len; return; }

        len = (float)System.Math.Sqrt(fx * fx + fz * fz);
        if (len > 0.0001f) { x = fx / len; z = fz / len; return; }

        // facing nowhere and at a standstill — fall back to straight ahead
        x = 0f;
        z = 1f;
    }

    public void Start(double now, float vx, float vz, float fx, float fz)
    {
        EntryDir(vx, vz, fx, fz, out dx, out dz);
        // A ball at rest still carries at MinSpeed, 4 m/s.
        speed = System.Math.Max((float)System.Math.Sqrt(vx * vx + vz * vz), MinSpeed);
        t0 = now;
        u = 0f;
        Active = true;
    }

    public SlingStep Step(double now, float distance, float stretch, bool blocked)
    {
        if (!Active) return SlingStep.Idle;

        // Blocked is tested before firing, so a blocked step aborts even when the stretch is
        // covered on that same step.
        if (blocked)
        {
            Active = false;
            return SlingStep.Abort;
        }

        if (distance >= stretch || now - t0 >= MaxSeconds)
        {
            Active = false;
            return SlingStep.Fire;
        }

        // u changes only on a carry step. A zero or negative stretch counts as fully through and
        // gives MinGive. For example, u of 0.5 gives a Give of 0.25, and past about 0.55 the
        // square drops under 0.2, so MinGive holds.
        u = stretch <= 0f ? 1f : System.Math.Max(0f, distance / stretch);
        return SlingStep.Carry;
    }

    /// <summary>How much of the carry the move gives, 1 at the start and falling off as a square towards the end, never below MinGive.</summary>
    public float Give { get { return System.Math.Max(MinGive, (1f - u) * (1f - u)); } }

    /// <summary>Where this carries the ball this step, relative to where it was.</summary>
    public float CarryX { get { return dx * speed * Give; } }

    /// <summary>Where this carries the ball this step, relative to where it was.</summary>
    public float CarryZ { get { return dz * speed * Give; } }

    /// <summary>The impulse that throws it, against the carry direction.</summary>
    public float ImpulseX(float slingSpeed) { return -dx * slingSpeed; }

    /// <summary>The impulse that throws it, against the carry direction.</summary>
    public float ImpulseZ(float slingSpeed) { return -dz * slingSpeed; }
}
