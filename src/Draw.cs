/*
 * Predicts a ball's flight for the player's current aim. It gathers the golfer's ball, swing type,
 * wind, gravity and drag into a FlightIn, hands that to Flight.Simulate, and copies the flat float
 * result into Vector3 points. Predict passes those points to a Trail, and LandingAt returns only
 * the last one. Both share the static buffers and the ground mask, so each call overwrites the
 * previous result.
 */
using UnityEngine;

namespace SBGItems;

// Predicts where a swing sends the ball, for the trail and the landing spot.
internal static class Draw
{
    /// <summary>
    /// Eight seconds at Unity's default 0.02 s fixed step is 400 steps, so 401 points leave room
    /// for one more than that.
    /// </summary>
    private const int MaxPoints = 401;

    private static readonly float[] buf = new float[3 * MaxPoints];
    private static readonly Vector3[] pts = new Vector3[MaxPoints];

    public static readonly Color InsightColor = new(0.3f, 0.76f, 0.91f);
    public static readonly Color GuessColor = new(0.6f, 0.6f, 0.6f);

    /// <summary>
    /// The delegate is cached once, so a prediction does not allocate a new delegate from the
    /// method group each time. GroundHit reads mask, which Simulate sets before it calls
    /// Flight.Simulate.
    /// </summary>
    private static readonly GroundTest ground = GroundHit;
    private static int mask;

    private static bool GroundHit(float ax, float ay, float az, float bx, float by, float bz,
        out float hx, out float hy, out float hz)
    {
        hx = hy = hz = 0f;
        // Tests the segment between two consecutive points against the ball-groundable layers
        // only, ignoring triggers; on a miss the outs stay zero.
        if (!Physics.Linecast(new Vector3(ax, ay, az), new Vector3(bx, by, bz), out var hit, mask,
                QueryTriggerInteraction.Ignore))
            return false;
        hx = hit.point.x;
        hy = hit.point.y;
        hz = hit.point.z;
        return true;
    }

    public static float FullPower(PlayerGolfer g) => Game.FullPower(Game.SwingTypeOf(g));

    public static void Predict(PlayerInfo p, float pitch, float power, Trail trail, Color color, float width)
    {
        var count = Simulate(p, pitch, power, out var hit);
        if (count == 0)
        {
            trail.Hide();
            return;
        }
        trail.Show(pts, count, hit, color, width);
    }

    public static Vector3? LandingAt(PlayerInfo p, float pitch, float power)
    {
        // Putts get no landing spot, even though Simulate would return a two-point line for them.
        if (Flight.IsPutt(pitch)) return null;
        var count = Simulate(p, pitch, power, out var hit);
        if (!hit || count <= 0) return null;
        return pts[count - 1];
    }

    private static int Simulate(PlayerInfo p, float pitch, float power, out bool hit)
    {
        hit = false;
        var golfer = p.AsGolfer;
        var ball = golfer == null ? null : golfer.OwnBall;
        if (golfer == null || ball == null) return 0;

        var t = golfer.transform;
        Flight.Direction(t.forward.x, t.forward.y, t.forward.z, t.right.x, t.right.y, t.right.z, pitch,
            out var dx, out var dy, out var dz);
        var start = ball.transform.position;

        if (Flight.IsPutt(pitch))
        {
            pts[0] = start;
            // A putt is drawn as a flat 8 m line along the horizontal part of the aim. If that
            // part has zero length, normalized gives zero and both points coincide.
            pts[1] = start + new Vector3(dx, 0f, dz).normalized * 8f;
            hit = true;
            return 2;
        }

        var swing = Game.SwingTypeOf(golfer);
        var hittable = ball.AsEntity.AsHittable;
        var settings = GameManager.GolfBallSettings;
        var wind = Game.WindOf(hittable);
        var windVec = WindManager.Wind;
        var gravity = Physics.gravity;
        var swingPower = power * BrianJrLogic.Factor(Effects.IsActive(p.netId, ModItem.BrianJr), Rt.N(Num.BrianJrPower));
        mask = GameManager.LayerSettings.BallGroundableMask;

        // Giant and rocket swings use their own air drag factors from the game's ball settings.
        var drag = swing switch
        {
            SwingType.JumboBurgerGiant => settings.JumboBurgerGiantSwingLinearAirDragFactor,
            SwingType.RocketDriver => settings.RocketDriverSwingLinearAirDragFactor,
            _ => settings.LinearAirDragFactor,
        };

        var input = new FlightIn
        {
            X = start.x, Y = start.y, Z = start.z,
            Dx = dx, Dy = dy, Dz = dz,
            Speed = Game.SwingSpeed(hittable, swing, swingPower),
            Gx = gravity.x, Gy = gravity.y, Gz = gravity.z,
            Wx = windVec.x, Wy = windVec.y, Wz = windVec.z,
            Drag = drag,
            WindFactor = wind.WindFactor,
            CrossWindFactor = wind.CrossWindFactor,
            Dt = Time.fixedDeltaTime,
            MaxSeconds = 8f,
        };

        var count = Flight.Simulate(in input, buf, ground, out hit);
        for (var i = 0; i < count; i++)
            pts[i] = new Vector3(buf[3 * i], buf[3 * i + 1], buf[3 * i + 2]);
        return count;
    }
}
