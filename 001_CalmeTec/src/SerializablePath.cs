/*
 * Represents 3D paths as lists of straight or Bezier segments, each shifted by an offset, and
 * samples positions, tangents and normals along them. A compound path maps a parameter t to one
 * segment and a local t in one of two ways: by arc length across all segments, or by giving each
 * segment an equal share of t. It then hands the work to that segment. Each segment caches its
 * approximate length until a point setter changes it. Splitting a compound path cuts the one
 * segment at t and sorts the other segments into two new compound paths.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A 3D path made up from straight lines and bezier curves.
///
/// Note that although all segments are meant to be contiguous, seperating them
/// out is useful because it allows control over how they're moved over time.
/// You can decide to have moving objects follow the path segments along the
/// path and ignore where the segments join.
/// </summary>
[System.Serializable]
public class SerializableCompoundPath3
{
    [SerializeField]
    public List<SerializableSegmentWithOffset3> Segments;

    public SerializableCompoundPath3(List<SerializableSegmentWithOffset3> segments = null)
    {
        // A null list is replaced with an empty one, so Segments is never null after construction.
        Segments = segments;
        if (Segments == null)
            Segments = new List<SerializableSegmentWithOffset3>();
    }

    public float Length
    {
        get
        {
            // Segment lengths are summed again on every call; only each segment caches its own
            // length.
            float result = 0;
            foreach (var segment in Segments)
                result += segment.Path.Length;
            return result;
        }
    }

    public SerializableSegmentWithOffset3 GetSegmentAndSegmentT(float t, out float segmentT)
    {
        // With no segments, the method returns null with segmentT 0, so GetPosition, GetTangent
        // and Split need at least one segment.
        if (Segments.Count == 0)
        {
            segmentT = 0;
            return null;
        }
        var totalLength = Length;
        // For example, with segment lengths 2 and 6 and t = 0.5, the desired length is 4. The
        // first segment ends at 2, so the second is chosen with segmentT = (4 - 2) / 6 ≈ 0.33.
        var desiredLength = t * totalLength;
        var runningLength = 0f;
        foreach (var segment in Segments)
        {
            var segmentLength = segment.Path.Length;
            // Because of >=, a point exactly on a boundary belongs to the earlier segment with
            // segmentT 1, and t = 0 picks the first segment with segmentT 0.
            if (runningLength + segmentLength >= desiredLength)
            {
                segmentT = (desiredLength - runningLength) / segmentLength;
                return segment;
            }
            runningLength += segmentLength;
        }
        // Clamp to last segment as a fallback.
        var lastSegment = Segments[Segments.Count - 1];
        // This is reached only when t times the length exceeds the total, so segmentT goes past 1.
        // With lengths 2 and 6 and t = 1.5, it gives (12 - 2) / 6 ≈ 1.67.
        segmentT = (desiredLength - (runningLength - lastSegment.Path.Length)) / lastSegment.Path.Length;
        return lastSegment;
    }

    public SerializableSegmentWithOffset3 GetSegmentAndSegmentTIgnoreSegmentLength(float t, out float segmentT)
    {
        // Each segment gets an equal share of t regardless of its length. With three segments, t =
        // 0.6 gives 1.8, which is segment 1 at local 0.8; t = 1 clamps to segment 2 at local 1.
        float segmentTAll = t * Segments.Count;
        int segmentIndex = Mathf.Clamp((int)segmentTAll, 0, Segments.Count - 1);
        segmentT = segmentTAll - segmentIndex;
        return Segments[segmentIndex];
    }

    public Vector3 GetPosition(float t)
    {
        SerializableSegmentWithOffset3 segment = GetSegmentAndSegmentT(t, out float segmentT);
        // The offset shifts positions only; tangents and normals come from the segment's path
        // alone.
        return segment.Path.GetPosition(segmentT) + segment.Offset;
    }

    public Vector3 GetTangent(float t)
    {
        SerializableSegmentWithOffset3 segment = GetSegmentAndSegmentT(t, out float segmentT);
        return segment.Path.GetTangent(segmentT);
    }

    public Vector3 GetNormal(float t, Vector3 perpendicular)
    {
        return SerializablePathSegment3.GetNormal(
            GetTangent(t), perpendicular);
    }

    public Vector3 GetPositionIgnoreSegmentLength(float t)
    {
        SerializableSegmentWithOffset3 segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out float segmentT);
        return segment.Path.GetPosition(segmentT) + segment.Offset;
    }

    public Vector3 GetTangentIgnoreSegmentLength(float t)
    {
        SerializableSegmentWithOffset3 segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out float segmentT);
        return segment.Path.GetTangent(segmentT);
    }

    public Vector3 GetNormalIgnoreSegmentLength(float t, Vector3 perpendicular)
    {
        return SerializablePathSegment3.GetNormal(
            GetTangentIgnoreSegmentLength(t), perpendicular);
    }

    public void Split(float t, out SerializableCompoundPath3 first, out SerializableCompoundPath3 second)
    {
        var segment = GetSegmentAndSegmentT(t, out float segmentT);
        Split(segment, segmentT, out first, out second);
    }


    public void SplitIgnoreSegmentLength(float t, out SerializableCompoundPath3 first, out SerializableCompoundPath3 second)
    {
        var segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out float segmentT);
        Split(segment, segmentT, out first, out second);
    }

    private void Split(SerializableSegmentWithOffset3 splitSegment, float segmentT, out SerializableCompoundPath3 first, out SerializableCompoundPath3 second)
    {
        splitSegment.Path.Split(segmentT, out SerializablePathSegment3 splitFirsts, out SerializablePathSegment3 splitSeconds);
        var firsts = new List<SerializableSegmentWithOffset3>();
        var seconds = new List<SerializableSegmentWithOffset3>();
        // The flag starts true and turns false at the matching segment, so earlier segments go to
        // first and later ones to second. Both halves of the cut segment keep its Offset.
        bool reachedSplit = true;
        foreach (var segment in Segments)
        {
            if (segment == splitSegment)
            {
                firsts.Add(new SerializableSegmentWithOffset3(splitFirsts, splitSegment.Offset));
                seconds.Add(new SerializableSegmentWithOffset3(splitSeconds, splitSegment.Offset));
                reachedSplit = false;
            }
            else
            {
                if (reachedSplit)
                    firsts.Add(segment);
                else
                    seconds.Add(segment);
            }
        }
        first = new SerializableCompoundPath3(firsts);
        second = new SerializableCompoundPath3(seconds);
    }
}

/// <summary>
/// A simple path segment that can be a straight likn, quadratic or cubic
/// bezier.
///
/// Includes some utility methods and goodies to generate approximate lengths
/// of beziers with, which can be useful for some things.
/// </summary>
[System.Serializable]
public class SerializablePathSegment3
{
    [SerializeField]
    private PathMode _Mode;
    /// <summary>
    /// LengthCached and CachedLength are serialized with the points, so a computed length is kept
    /// across save and load. Every point setter clears the flag.
    /// </summary>
    [SerializeField]
    private bool LengthCached = false;
    [SerializeField]
    private float CachedLength;

    [SerializeField]
    private Vector3 _StartPoint;
    [SerializeField]
    private Vector3 _ControlPoint0;
    [SerializeField]
    private Vector3 _ControlPoint1;
    [SerializeField]
    private Vector3 _EndPoint;

    /// <summary>
    /// Mode has no setter; the constructor that ran fixes it.
    /// </summary>
    public PathMode Mode { get { return _Mode; } }
    public Vector3 StartPoint
    {
        get { return _StartPoint; }
        set { _StartPoint = value; LengthCached = false; }
    }
    public Vector3 ControlPoint0
    {
        get { return _ControlPoint0; }
        set { _ControlPoint0 = value; LengthCached = false; }
    }
    public Vector3 ControlPoint1
    {
        get { return _ControlPoint1; }
        set { _ControlPoint1 = value; LengthCached = false; }
    }
    public Vector3 EndPoint
    {
        get { return _EndPoint; }
        set { _EndPoint = value; LengthCached = false; }
    }

    public enum PathMode { StraightLine, OneControlPointBezier, TwoControlPointBezier }

    public SerializablePathSegment3(Vector3 startPoint, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _EndPoint = endPoint;
        _Mode = PathMode.StraightLine;
    }

    public SerializablePathSegment3(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _ControlPoint0 = controlPoint;
        _EndPoint = endPoint;
        _Mode = PathMode.OneControlPointBezier;
    }

    public SerializablePathSegment3(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _ControlPoint0 = controlPoint0;
        _ControlPoint1 = controlPoint1;
        _EndPoint = endPoint;
        _Mode = PathMode.TwoControlPointBezier;
    }

    /// <summary>
    /// The length of the path, which for anything other than a straight line
    /// segment is approximate (because no closed form method is known for
    /// calculating the arc length).
    /// </summary>
    public float Length
    {
        get
        {
            if (LengthCached)
                return CachedLength;
            CachedLength = 0;
            if (Mode == PathMode.StraightLine)
            {
                CachedLength = Vector3.Distance(StartPoint, EndPoint);
            }
            else
            {
                // Curves are measured as 50 straight chords between the points at t = 0.02, 0.04,
                // up to 1. This sum can't exceed the true arc length.
                var approxSteps = 50;
                var lastPoint = StartPoint;
                for (int i = 0; i < approxSteps; ++i)
                {
                    var newPoint = GetPosition((i + 1) / (float)approxSteps);
                    CachedLength += Vector3.Distance(lastPoint, newPoint);
                    lastPoint = newPoint;
                }
            }
            LengthCached = true;
            return CachedLength;
        }
    }

    /// <summary>
    /// Return the value for the path at the provided normalized value.
    /// </summary>
    public Vector3 GetPosition(float t)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                // t is not clamped, so values outside 0 to 1 extrapolate along the line.
                return (1 - t) * _StartPoint + t * EndPoint;
            case PathMode.OneControlPointBezier:
                return BezierUtil.GetPosition(StartPoint, ControlPoint0, EndPoint, t);
            default:
                return BezierUtil.GetPosition(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t);
        }
    }

    /// <summary>
    /// Return the derivative for the path at the provided normalized value.
    ///
    /// Note that this always return a normalized tangent.
    /// </summary>
    public Vector3 GetTangent(float t)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                // A straight line has the same tangent for every t.
                return (EndPoint - StartPoint).normalized;
            case PathMode.OneControlPointBezier:
                // Unity's normalized returns a zero vector when the derivative is near zero.
                return BezierUtil.GetDerivative(StartPoint, ControlPoint0, EndPoint, t)
                    .normalized;
            default:
                return BezierUtil.GetDerivative(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t)
                    .normalized;
        }
    }

    /// <summary>
    /// Get the normalized normal vector of a path with the given tangent and
    /// perpendicular vectors.
    /// </summary>
    public static Vector3 GetNormal(Vector3 tangent, Vector3 perpendicular)
    {
        // The argument order sets the side. A tangent of (1,0,0) with perpendicular (0,1,0) gives
        // (0,0,-1), and swapping the arguments flips the result.
        return Vector3.Normalize(Vector3.Cross(perpendicular, tangent));
    }

    /// <summary>
    /// Get the normalized normal vector of a path at the given normalized
    /// distance, with the given perpendicular vector.
    /// </summary>
    public Vector3 GetNormal(float t, Vector3 perpendicular)
    {
        return GetNormal(GetTangent(t), perpendicular);
    }

    public void Split(float t, out SerializablePathSegment3 first, out SerializablePathSegment3 second)
    {
        switch (Mode)
        {
            case PathMode.StraightLine:
                {
                    // Both halves share the point at t, so they join exactly and keep the
                    // straight-line mode.
                    var mid = GetPosition(t);
                    first = new SerializablePathSegment3(_StartPoint, mid);
                    second = new SerializablePathSegment3(mid, _EndPoint);
                    break;
                }
            case PathMode.OneControlPointBezier:
                {
                    // BezierUtil supplies the shared end point and the new control points, and
                    // each half keeps the original mode.
                    BezierUtil.Split(StartPoint, ControlPoint0, EndPoint, t,
                        out Vector3 firstEnd, out Vector3 firstControl, out Vector3 secondControl);
                    first = new SerializablePathSegment3(StartPoint, firstControl, firstEnd);
                    second = new SerializablePathSegment3(firstEnd, secondControl, EndPoint);
                    break;
                }
            default:
                {
                    BezierUtil.Split(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t,
                        out Vector3 firstEnd, out Vector3 firstControl0, out Vector3 firstControl1,
                        out Vector3 secondControl0, out Vector3 secondControl1);
                    first = new SerializablePathSegment3(StartPoint, firstControl0, firstControl1, firstEnd);
                    second = new SerializablePathSegment3(firstEnd, secondControl0, secondControl1, EndPoint);
                    break;
                }
        }
    }
}
