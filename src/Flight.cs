using System;

namespace SBGItems;

/// <summary>
/// Pure ball-flight and aim maths with no Unity types.
/// </summary>
public static class Flight
{
    /// <summary>The putt length, in metres.</summary>
    public const float PuttLength = 8f;

    /// <summary>Walks the ball forward: per step it applies gravity, then drag against the air the
    /// ball moves through (the wind split into a part along the ball's velocity and a part across it),
    /// then moves the ball by dt.
    /// Writes {x,y,z} triples into pts, returns how many it wrote. Stops at the ground or after MaxSeconds.
    /// hit is true only when the ground was found, so the caller can mark the point the ball comes to rest at.</summary>
    public static int Simulate(in FlightIn f, float[] pts, GroundTest ground, out bool hit)
    {
        hit = false;
        pts[0] = f.X; pts[1] = f.Y; pts[2] = f.Z;
        // A non-positive Dt gives only the start point and avoids dividing by zero.
        if (f.Dt <= 0f) return 1;
        // The -0.001 stops float error from adding a step: MaxSeconds 3 and Dt 0.02 give 150
        // steps, not 151. The cap keeps the start plus every step inside pts.
        int maxStep = Math.Min((int)Math.Ceiling(f.MaxSeconds / f.Dt - 0.001f), pts.Length / 3 - 1);
        float x = f.X, y = f.Y, z = f.Z;
        float vx = f.Dx * f.Speed, vy = f.Dy * f.Speed, vz = f.Dz * f.Speed;
        for (int i = 1; i <= maxStep; i++)
        {
            vx += f.Gx * f.Dt; vy += f.Gy * f.Dt; vz += f.Gz * f.Dt;
            float dotl = vx * vx + vy * vy + vz * vz;
            // The wind's part along the ball's velocity.
            float ndotl = dotl < 1e-12f ? 0f : (f.Wx * vx + f.Wy * vy + f.Wz * vz) / dotl;
            float nx = vx * ndotl, ny = vy * ndotl, nz = vz * ndotl;
            // The air the ball sees: the part along its path scaled by WindFactor,
            // the part across it by CrossWindFactor.
            float ax = nx * f.WindFactor + (f.Wx - nx) * f.CrossWindFactor;
            float ay = ny * f.WindFactor + (f.Wy - ny) * f.CrossWindFactor;
            float az = nz * f.WindFactor + (f.Wz - nz) * f.CrossWindFactor;
            // b is the ball's velocity relative to that air.
            float bx = vx - ax, by = vy - ay, bz = vz - az;
            // Drag never turns negative.
            float keep = Math.Max(0f, f.Drag * (bx * bx + by * by + bz * bz) * f.Dt);
            vx -= bx * keep; vy -= by * keep; vz -= bz * keep;
            float nx2 = x + vx * f.Dt, ny2 = y + vy * f.Dt, nz2 = z + vz * f.Dt;
            // A ground hit replaces the step's end with the point the test found.
            if (ground != null && ground(x, y, z, nx2, ny2, nz2, out float gx, out float gy, out float gz)) { nx2 = gx; ny2 = gy; nz2 = gz; hit = true; }
            pts[3 * i] = nx2; pts[3 * i + 1] = ny2; pts[3 * i + 2] = nz2;
            // The count includes the start point.
            if (hit) return i + 1;
            x = nx2; y = ny2; z = nz2;
        }
        return maxStep + 1;
    }

    /// <summary>The shot's direction with its loft: the forward vector turned about the axis r
    /// by -pitchDeg degrees, so the line the player sees is the flight the ball takes.</summary>
    public static void Direction(float fx, float fy, float fz, float rx, float ry, float rz, float pitchDeg, out float dx, out float dy, out float dz)
    {
        // Rodrigues rotation about r. The result keeps its length only when r is a unit vector.
        double angle = -pitchDeg * Math.PI / 180d;
        double cos = Math.Cos(angle), sin = Math.Sin(angle);
        double cx = ry * fz - rz * fy, cy = rz * fx - rx * fz, cz = rx * fy - ry * fx;
        double along = rx * fx + ry * fy + rz * fz;
        dx = (float)(fx * cos + cx * sin + rx * along * (1d - cos));
        dy = (float)(fy * cos + cy * sin + ry * along * (1d - cos));
        dz = (float)(fz * cos + cz * sin + rz * along * (1d - cos));
    }

    /// <summary>Whether the shot would be a putt: no upward pitch.</summary>
    public static bool IsPutt(float pitchDeg) => pitchDeg <= 0f;
}
