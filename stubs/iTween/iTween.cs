// Stand-in for iTween (path maths, with the product's added path helpers): a Catmull-Rom curve through the given points,
// sampled into a polyline; lengths, percents and nearest points are measured along that polyline. DrawPath draws nowhere.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class iTween
{
    const int Samples = 10;

    static Vector3[] Pos(Transform[] path) => path.Select(t => t.position).ToArray();

    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }

    // The curve through the points, sampled; consecutive duplicates dropped.
    static List<Vector3> Curve(Vector3[] p)
    {
        var r = new List<Vector3>();
        if (p.Length == 0) return r;
        if (p.Length == 1) { r.Add(p[0]); return r; }
        for (int i = 0; i < p.Length - 1; i++)
        {
            Vector3 a = i > 0 ? p[i - 1] : 2f * p[0] - p[1], d = i + 2 < p.Length ? p[i + 2] : 2f * p[i + 1] - p[i];
            for (int s = 0; s < Samples; s++)
            {
                var v = CatmullRom(a, p[i], p[i + 1], d, (float)s / Samples);
                if (r.Count == 0 || r[r.Count - 1] != v) r.Add(v);
            }
        }
        if (r[r.Count - 1] != p[p.Length - 1]) r.Add(p[p.Length - 1]);
        return r;
    }

    static float Length(IList<Vector3> l) { float s = 0f; for (int i = 1; i < l.Count; i++) s += Vector3.Distance(l[i - 1], l[i]); return s; }

    // Length along the polyline up to its point nearest to p.
    static float LengthTo(IList<Vector3> l, Vector3 p)
    {
        float best = float.MaxValue, at = 0f, run = 0f;
        for (int i = 0; i < l.Count; i++)
        {
            if (i > 0) run += Vector3.Distance(l[i - 1], l[i]);
            float d = (l[i] - p).sqrMagnitude;
            if (d < best) { best = d; at = run; }
        }
        return at;
    }

    public static Vector3[] getPathPoints(Transform[] path) => Curve(Pos(path)).ToArray();
    /// <summary>
    /// iTween takes path.Length * 20 samples over the whole curve, while this stub takes 10 per
    /// segment, so the lengths can differ slightly.
    /// </summary>
    public static float PathLength(Transform[] path) => Length(Curve(Pos(path)));
    public static float PathLength(Vector3[] path) => Length(Curve(path));
    public static float PathStraightRouteLength(Transform[] path) => Length(Pos(path));
    public static float getPartialPathLength(Transform[] path, Vector3 point) => LengthTo(Curve(Pos(path)), point);
    public static float getPathPointPercent(Vector3[] path, Vector3 point) { var c = Curve(path); return LengthTo(c, point) / Length(c); }
    public static float getPathPointPercent(Transform[] path, Vector3 point) => getPathPointPercent(Pos(path), point);

    // Lengths of the stretches between consecutive control points, along the curve or along a given (floor) path.
    public static float[] PathPartialLengths(Transform[] path) => PathPartialLengths(path, Curve(Pos(path)).ToArray());
    public static float[] PathPartialLengths(Transform[] path, Vector3[] along)
    {
        var at = path.Select(t => LengthTo(along, t.position)).ToArray();
        return Enumerable.Range(1, at.Length - 1).Select(i => at[i] - at[i - 1]).ToArray();
    }
    public static float[] PathPartialPercents(Transform[] path) => Percents(PathPartialLengths(path));
    public static float[] PathPartialPercents(Transform[] path, Vector3[] along) => Percents(PathPartialLengths(path, along));
    static float[] Percents(float[] l) { float s = l.Sum(); return l.Select(x => s > 0f ? x / s : 0f).ToArray(); }

    public static float getPartialPathLength(Vector3[] path, float percent) => Mathf.Clamp01(percent) * Length(Curve(path));
    public static bool nearlyEqualFloats(float a, float b, float epsilon) => Mathf.Abs(a - b) <= epsilon;
    public static Vector3 PointOnPath(Transform[] path, float percent) => PointOnPath(Pos(path), percent);
    /// <summary>
    /// Here percent is a share of the distance along the sampled polyline, clamped to 0..1; iTween
    /// instead gives each segment an equal share of percent, whatever its length, and does not
    /// clamp.
    /// </summary>
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        var c = Curve(path);
        float goal = Mathf.Clamp01(percent) * Length(c), run = 0f;
        for (int i = 1; i < c.Count; i++)
        {
            float d = Vector3.Distance(c[i - 1], c[i]);
            if (run + d >= goal) return Vector3.Lerp(c[i - 1], c[i], d > 0f ? (goal - run) / d : 0f);
            run += d;
        }
        return c.Count > 0 ? c[c.Count - 1] : Vector3.zero;
    }

    public static void DrawPath(Transform[] path, Color color) { }
    public static void DrawPath(Vector3[] path, Color color) { }
}
