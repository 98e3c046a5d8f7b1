/*
 * Models a 3D path as a straight line, a quadratic or cubic Bézier, or a compound list of child
 * Path3 objects, and evaluates position, unit tangent and normal at a parameter t that runs from 0
 * at the start to 1 at the end. A compound path maps t to one child and a local t, either by arc
 * length or by giving each child an equal share, chosen per nesting depth by the optional
 * ignoreSegmentLengthAtRecursionDepth callback, and then recurses into that child. Length is
 * computed lazily and cached, and the point setters and EditableChildSegments clear the cache.
 * Split, SplitSubSection and DeepCopy return new paths, while Translate and FlattenHierarchy
 * change this one in place.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Path3
{
    public enum PathMode
    {
        StraightLine,
        OneControlPointBezier,
        TwoControlPointBezier,
        CompoundPath
    }

    /// <summary>
    /// The mode is fixed by the constructor used and nothing changes it afterwards, so a path keeps
    /// its kind for life.
    /// </summary>
    PathMode _Mode;
    /// <summary>
    /// This is the cache flag for CachedLength; every point setter below resets it so that the next
    /// Length read recomputes.
    /// </summary>
    bool LengthCached = false;
    float CachedLength;

    Vector3 _StartPoint;
    Vector3 _ControlPoint0;
    Vector3 _ControlPoint1;
    Vector3 _EndPoint;

    /// <summary>
    /// The list is set only for compound paths; line and curve paths leave it null, which
    /// ChildSegmentsCount treats as zero children.
    /// </summary>
    List<Path3> _ChildSegments;

    public PathMode Mode => _Mode;

    public Vector3 StartPoint
    {
        get => _StartPoint;

        set
        {
            _StartPoint = value;
            LengthCached = false;
        }
    }

    public Vector3 ControlPoint0
    {
        get => _ControlPoint0;

        set
        {
            _ControlPoint0 = value;
            LengthCached = false;
        }
    }

    public Vector3 ControlPoint1
    {
        get => _ControlPoint1;

        set
        {
            _ControlPoint1 = value;
            LengthCached = false;
        }
    }

    public Vector3 EndPoint
    {
        get => _EndPoint;

        set
        {
            _EndPoint = value;
            LengthCached = false;
        }
    }

    /// <summary>
    /// Reading this property clears the cached length, since the caller may add, remove or reorder
    /// children through the returned list.
    /// </summary>
    public List<Path3> EditableChildSegments
    {
        get
        {
            LengthCached = false;
            return _ChildSegments;
        }
    }

    /// <summary>
    /// Creates an empty compound path, whose children are added through EditableChildSegments.
    /// </summary>
    public Path3()
    {
        _ChildSegments = new List<Path3>();
        _Mode = PathMode.CompoundPath;
    }

    public Path3(Vector3 startPoint, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _EndPoint = endPoint;
        _Mode = PathMode.StraightLine;
    }

    public Path3(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _ControlPoint0 = controlPoint;
        _EndPoint = endPoint;
        _Mode = PathMode.OneControlPointBezier;
    }

    public Path3(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint)
    {
        _StartPoint = startPoint;
        _ControlPoint0 = controlPoint0;
        _ControlPoint1 = controlPoint1;
        _EndPoint = endPoint;
        _Mode = PathMode.TwoControlPointBezier;
    }

    public Path3(List<Path3> childSegments)
    {
        // Stores the caller's list itself rather than a copy, so later changes to that list change
        // this path.
        _ChildSegments = childSegments;
        _Mode = PathMode.CompoundPath;
    }

    public float Length
    {
        get
        {
            if (LengthCached)
                return CachedLength;

            // Curves are measured as a polyline of 50 chords between points at t = 0, 0.02, ...,
            // 1; a chord never exceeds its arc, so the result can fall slightly short of the true
            // length.
            const int resolution = 50;

            CachedLength = 0f;
            // Sums the child lengths, each of which caches itself, so a parent read that follows
            // child reads costs only one pass over the list.
            if (_Mode == PathMode.CompoundPath)
            {
                foreach (Path3 childSegment in _ChildSegments)
                {
                    CachedLength += childSegment.Length;
                }
            }
            else if (_Mode == PathMode.StraightLine)
                CachedLength = Vector3.Distance(StartPoint, EndPoint);
            else
            {
                Vector3 previousPoint = StartPoint;
                for (int i = 0; i < resolution; ++i)
                {
                    // Only curve modes reach this branch, and they ignore the callback, so calling
                    // GetPosition without one is enough.
                    Vector3 nextPoint = GetPosition((i + 1) / (float)resolution);
                    CachedLength += Vector3.Distance(previousPoint, nextPoint);
                    previousPoint = nextPoint;
                }
            }
            LengthCached = true;
            return CachedLength;
        }
    }

    public int ChildSegmentsCount
    {
        get
        {
            return _ChildSegments?.Count ?? 0;
        }
    }

    // returns segment index from 0 (first child segment) to childSegments.Count - 1 (last segment)
    int GetSegmentAndSegmentT(float t, out float segmentT)
    {
        // can't think of a way to make the functions work without any child segments, so just return the entire segment for that degenerate case
        if (_ChildSegments.Count == 0)
        {
            segmentT = 0;
            return 0;
        }

        // Get segment we need to get position for based on t's position on this segment
        float pathLength = Length;
        // For the arc-length mapping, children of lengths 2 and 6 with t = 0.5 give distance 4;
        // child 0 ends at 2, so child 1 is picked with local t (4 - 2) / 6 ≈ 0.33.
        float distance = t * pathLength;
        float distSoFar = 0;

        for (int i = 0; i < _ChildSegments.Count; ++i)
        {
            float segmentLength = _ChildSegments[i].Length;
            // The >= makes a distance that lies on a boundary belong to the earlier child, so t =
            // 0.25 above gives child 0 at local t 1 rather than child 1 at local t 0.
            if (distSoFar + segmentLength >= distance)
            {
                segmentT = (distance - distSoFar) / segmentLength;
                return i;
            }
            distSoFar += segmentLength;
        }

        // This is reached only when distance exceeds the summed child lengths, as with t > 1 or
        // rounding; the last child then gets a local t measured from its start, which may exceed
        // 1.
        Path3 lastSegment = _ChildSegments[_ChildSegments.Count - 1];
        segmentT = (distance - (distSoFar - lastSegment.Length)) / lastSegment.Length;
        return _ChildSegments.Count - 1;
    }

    /// <summary>
    /// For the equal-share mapping with 4 children, t = 0.6 gives 2.4, so child 2 at local t 0.4; t
    /// = 1 gives 4, which is clamped to child 3 at local t 1.
    /// </summary>
    int GetSegmentAndSegmentTIgnoreSegmentLength(float t, out float segmentT)
    {
        // Get segment we need to get position for by dividing into equal segments without looking at their individual length
        float segmentTAll = t * _ChildSegments.Count;
        // The clamp keeps t = 1 on the last child and t < 0 on the first; because the local t is
        // taken from the clamped index, it can fall outside 0..1 when t is outside 0..1.
        int segment = Mathf.Clamp((int)segmentTAll, 0, _ChildSegments.Count - 1);
        segmentT = segmentTAll - segment;
        return segment;
    }



#region Get Point and Tangent

    /// <summary>
    /// Dispatches on the mode; recursionDepth counts compound levels from 0 at the path GetPosition
    /// was called on, which lets the callback choose equal shares at some depths (for example d
    /// =&gt; d == 0 for the top level only) and arc length elsewhere.
    /// </summary>
    Vector3 GetPositionInternal(float t, int recursionDepth, Func<int, bool> ignoreSegmentLengthAtRecursionDepth)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                // This is linear interpolation, so a t outside 0..1 extrapolates along the line.
                return (1f - t) * StartPoint + t * EndPoint;
            case PathMode.OneControlPointBezier:
                return BezierUtil.GetPosition(StartPoint, ControlPoint0, EndPoint, t);
            case PathMode.TwoControlPointBezier:
                return BezierUtil.GetPosition(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t);
            default:
                int segment;
                float segmentT;
                if (ignoreSegmentLengthAtRecursionDepth != null && ignoreSegmentLengthAtRecursionDepth(recursionDepth))
                    segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out segmentT);
                else
                    segment = GetSegmentAndSegmentT(t, out segmentT);
                return _ChildSegments[segment].GetPositionInternal(segmentT, recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
        }
    }

    public Vector3 GetPosition(float t, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        return GetPositionInternal(t, 0, ignoreSegmentLengthAtRecursionDepth);
    }


    /// <summary>
    /// Follows the same descent as GetPositionInternal but returns the normalized direction, which
    /// for a straight line is the same for every t.
    /// </summary>
    Vector3 GetTangentInternal(float t, int recursionDepth, Func<int, bool> ignoreSegmentLengthAtRecursionDepth)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                // Unity's normalized gives a zero vector for a zero-length input, so a line with
                // equal end points, or a curve point where the derivative vanishes, yields a zero
                // tangent.
                return (EndPoint - StartPoint).normalized;
            case PathMode.OneControlPointBezier:
                return BezierUtil.GetDerivative(StartPoint, ControlPoint0, EndPoint, t).normalized;
            case PathMode.TwoControlPointBezier:
                return BezierUtil.GetDerivative(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t).normalized;
            default:
                int segment;
                float segmentT;
                if (ignoreSegmentLengthAtRecursionDepth != null && ignoreSegmentLengthAtRecursionDepth(recursionDepth))
                    segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out segmentT);
                else
                    segment = GetSegmentAndSegmentT(t, out segmentT);
                return _ChildSegments[segment].GetTangentInternal(segmentT, recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
        }
    }

    public Vector3 GetTangent(float t, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        return GetTangentInternal(t, 0, ignoreSegmentLengthAtRecursionDepth);
    }


    /// <summary>
    /// Computes Cross(perpendicular, tangent) and normalizes it, so tangent (1,0,0) with
    /// perpendicular (0,1,0) gives (0,0,-1); a perpendicular parallel to the tangent gives a zero
    /// vector.
    /// </summary>
    public static Vector3 GetNormal(Vector3 tangent, Vector3 perpendicular)
    {
        return Vector3.Normalize(Vector3.Cross(perpendicular, tangent));
    }

    public Vector3 GetNormal(float t, Vector3 perpendicular, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        return GetNormal(GetTangent(t, ignoreSegmentLengthAtRecursionDepth), perpendicular);
    }

#endregion Get Point and Tangent

#region Deep Copy

    /// <summary>
    /// Rebuilds through the constructors, so the copy starts with an empty length cache and, for
    /// compound paths, shares no child objects or lists with this one.
    /// </summary>
    public Path3 DeepCopy()
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                return new Path3(_StartPoint, _EndPoint);
            case PathMode.OneControlPointBezier:
                return new Path3(_StartPoint, _ControlPoint0, _EndPoint);
            case PathMode.TwoControlPointBezier:
                return new Path3(_StartPoint, _ControlPoint0, _ControlPoint1, _EndPoint);
            default:
                List<Path3> copiedChildSegments = new List<Path3>();
                foreach (Path3 childSegment in _ChildSegments)
                {
                    copiedChildSegments.Add(childSegment.DeepCopy());
                }
                return new Path3(copiedChildSegments);
        }
    }

#endregion Deep Copy

#region Splitting

    /// <summary>
    /// Produces two new paths that meet at the point at t and leaves this path unchanged.
    /// </summary>
    public void Split(float t, out Path3 first, out Path3 second, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        SplitInternal(t, out first, out second, 0, ignoreSegmentLengthAtRecursionDepth);
    }

    void SplitInternal(float t, out Path3 first, out Path3 second, int recursionDepth, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                Vector3 pathPointStraightLine = GetPosition(t);
                first = new Path3(StartPoint, pathPointStraightLine);
                second = new Path3(pathPointStraightLine, _EndPoint);
                break;
            case PathMode.OneControlPointBezier:
                Vector3 pathPointOneControlPointBezier, firstControlPointOneControlPointBezier, secondControlPointOneControlPointBezier;
                BezierUtil.Split(StartPoint, ControlPoint0, EndPoint, t,
                    out pathPointOneControlPointBezier, out firstControlPointOneControlPointBezier, out secondControlPointOneControlPointBezier);
                // The halves come from the de Casteljau split; each half keeps one original end
                // point and shares the split point with the other half.
                first = new Path3(StartPoint, firstControlPointOneControlPointBezier, pathPointOneControlPointBezier);
                second = new Path3(pathPointOneControlPointBezier, secondControlPointOneControlPointBezier, EndPoint);
                break;
            case PathMode.TwoControlPointBezier:
                Vector3 pathPointTwoControlPointBezier, firstControlPoint0TwoControlPointBezier, firstControlPoint1TwoControlPointBezier,
                    secondControlPoint0TwoControlPointBezier, secondControlPoint1TwoControlPointBezier;
                BezierUtil.Split(StartPoint, ControlPoint0, ControlPoint1, EndPoint, t,
                    out pathPointTwoControlPointBezier, out firstControlPoint0TwoControlPointBezier, out firstControlPoint1TwoControlPointBezier,
                    out secondControlPoint0TwoControlPointBezier, out secondControlPoint1TwoControlPointBezier);
                first = new Path3(StartPoint, firstControlPoint0TwoControlPointBezier, firstControlPoint1TwoControlPointBezier, pathPointTwoControlPointBezier);
                second = new Path3(pathPointTwoControlPointBezier, secondControlPoint0TwoControlPointBezier, secondControlPoint1TwoControlPointBezier, EndPoint);
                break;
            default:
                int segment;
                float segmentT;
                if (ignoreSegmentLengthAtRecursionDepth != null && ignoreSegmentLengthAtRecursionDepth(recursionDepth))
                    segment = GetSegmentAndSegmentTIgnoreSegmentLength(t, out segmentT);
                else
                    segment = GetSegmentAndSegmentT(t, out segmentT);
                // Only the child containing t is split; the other children are deep-copied into
                // whichever half they fall in, so neither result shares objects with this path.
                _ChildSegments[segment].SplitInternal(segmentT, out Path3 firstSplitOfChildSegmentAtT, out Path3 secondSplitOfChildSegmentAtT,
                    recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
                List<Path3> firstChildSegments = new List<Path3>();
                List<Path3> secondChildSegments = new List<Path3>();
                bool beforeSegment = true;
                foreach (Path3 childSegment in _ChildSegments)
                {
                    // This is a reference comparison, so if the same instance appears more than
                    // once in the list, each occurrence is replaced by the split halves.
                    if (childSegment != _ChildSegments[segment])
                    {
                        if (beforeSegment)
                            firstChildSegments.Add(childSegment.DeepCopy());
                        else
                            secondChildSegments.Add(childSegment.DeepCopy());
                    }
                    else
                    {
                        firstChildSegments.Add(firstSplitOfChildSegmentAtT);
                        secondChildSegments.Add(secondSplitOfChildSegmentAtT);
                        // Children after this one go to the second half.
                        beforeSegment = false;
                    }
                }
                first = new Path3(firstChildSegments);
                second = new Path3(secondChildSegments);
                return;
        }
    }


    /// <summary>
    /// Returns a new path covering startT to endT, and the two bounds may be given in either order.
    /// </summary>
    public Path3 SplitSubSection(float startT, float endT, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        return SplitSubSectionInternal(startT, endT, 0, ignoreSegmentLengthAtRecursionDepth);
    }

    Path3 SplitSubSectionInternal(float startT, float endT, int recursionDepth, Func<int, bool> ignoreSegmentLengthAtRecursionDepth = null)
    {
        // Swapping the bounds lets callers pass them in either order.
        if (startT > endT)
        {
            float swap = endT;
            endT = startT;
            startT = swap;
        }

        switch (_Mode)
        {
            case PathMode.StraightLine:
                Vector3 subSectionStartPointOfStraightLine = Vector3.Lerp(StartPoint, EndPoint, startT);
                Vector3 subSectionEndPointOfStraightLine = Vector3.Lerp(StartPoint, EndPoint, endT);
                return new Path3(subSectionStartPointOfStraightLine, subSectionEndPointOfStraightLine);
            case PathMode.OneControlPointBezier:
                Vector3 subSectionStartPointOfOneControlPointBezier, subSectionControlPointOfOneControlPointBezier,
                    subSectionEndPointOfOneControlPointBezier;
                BezierUtil.GetSubSection(StartPoint, ControlPoint0, EndPoint, startT, endT,
                    out subSectionStartPointOfOneControlPointBezier, out subSectionControlPointOfOneControlPointBezier, out subSectionEndPointOfOneControlPointBezier);
                return new Path3(subSectionStartPointOfOneControlPointBezier, subSectionControlPointOfOneControlPointBezier, subSectionEndPointOfOneControlPointBezier);
            case PathMode.TwoControlPointBezier:
                Vector3 subSectionStartPointOfTwoControlPointBezier, subSectionControlPoint0OfTwoControlPointBezier,
                    subSectionControlPoint1OfTwoControlPointBezier, subSectionEndPointOfTwoControlPointBezier;
                BezierUtil.GetSubSection(StartPoint, ControlPoint0, ControlPoint1, EndPoint, startT, endT,
                    out subSectionStartPointOfTwoControlPointBezier, out subSectionControlPoint0OfTwoControlPointBezier,
                    out subSectionControlPoint1OfTwoControlPointBezier, out subSectionEndPointOfTwoControlPointBezier);
                return new Path3(subSectionStartPointOfTwoControlPointBezier, subSectionControlPoint0OfTwoControlPointBezier,
                    subSectionControlPoint1OfTwoControlPointBezier, subSectionEndPointOfTwoControlPointBezier);
            default:
                int beforeSegment, afterSegment;
                float beforeSegmentT, afterSegmentT;
                if (ignoreSegmentLengthAtRecursionDepth != null && ignoreSegmentLengthAtRecursionDepth(recursionDepth))
                {
                    beforeSegment = GetSegmentAndSegmentTIgnoreSegmentLength(startT, out beforeSegmentT);
                    afterSegment = GetSegmentAndSegmentTIgnoreSegmentLength(endT, out afterSegmentT);
                }
                else
                {
                    beforeSegment = GetSegmentAndSegmentT(startT, out beforeSegmentT);
                    afterSegment = GetSegmentAndSegmentT(endT, out afterSegmentT);
                }

                // Make sure we capture the whole segment when t is 1 (4 decimals accuracy = 1/10.000 percent)
                const float segmentTPrecision = 0.0001f;
                // For example, children of lengths 2 and 6 with startT 0.25 and endT in child 1
                // land at the end of child 0 (local t 1), so the start moves to child 1 at local t
                // 0 and no near-empty piece of child 0 is kept.
                if (beforeSegmentT > 1f - segmentTPrecision && beforeSegment < _ChildSegments.Count - 1 && beforeSegment < afterSegment)
                {
                    beforeSegmentT = 0f;
                    ++beforeSegment;
                }
                // Applies the same rule to the end bound: an end just past a child boundary moves
                // back to the end of the previous child, but never before the start bound's child.
                if (afterSegmentT < segmentTPrecision && afterSegment > 0 && afterSegment > beforeSegment)
                {
                    afterSegmentT = 1f;
                    --afterSegment;
                }
                // Local values within 0.0001 of either end are set exactly to 0 or 1, so 0.99995
                // becomes 1.
                if (beforeSegmentT < segmentTPrecision)
                    beforeSegmentT = 0f;
                if (afterSegmentT > 1f - segmentTPrecision)
                    afterSegmentT = 1f;

                // When both bounds fall in one child, the section is taken from that child alone,
                // one level deeper.
                if (beforeSegment == afterSegment)
                {
                    return _ChildSegments[beforeSegment].SplitSubSectionInternal(beforeSegmentT, afterSegmentT, recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
                }
                List<Path3> segments = new List<Path3>();
                // Keeps the part of the first child after beforeSegmentT; the discarded half goes
                // into undesiredPart, which the last child's split below reuses as its throwaway
                // out variable.
                _ChildSegments[beforeSegment].SplitInternal(beforeSegmentT, out Path3 undesiredPart, out Path3 firstSegment, recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
                segments.Add(firstSegment);
                // Children strictly between the two bounds are copied whole.
                for (int i = beforeSegment + 1; i < afterSegment; ++i)
                {
                    segments.Add(_ChildSegments[i].DeepCopy());
                }
                _ChildSegments[afterSegment].SplitInternal(afterSegmentT, out Path3 lastSegment, out undesiredPart, recursionDepth + 1, ignoreSegmentLengthAtRecursionDepth);
                segments.Add(lastSegment);
                // The result is compound even when the children are themselves compound, and
                // FlattenHierarchy can collapse that nesting.
                return new Path3(segments);
        }
    }

    #endregion Splitting


    /// <summary>
    /// Moves every point by offset and recurses into children; it writes the backing fields and
    /// leaves the cached length alone, which stays correct because a uniform shift doesn't change
    /// length.
    /// </summary>
    public void Translate(Vector3 offset)
    {
        switch (_Mode)
        {
            case PathMode.StraightLine:
                _StartPoint += offset;
                _EndPoint += offset;
                break;
            case PathMode.OneControlPointBezier:
                _StartPoint += offset;
                _ControlPoint0 += offset;
                _EndPoint += offset;
                break;
            case PathMode.TwoControlPointBezier:
                _StartPoint += offset;
                _ControlPoint0 += offset;
                _ControlPoint1 += offset;
                _EndPoint += offset;
                break;
            case PathMode.CompoundPath:
                foreach(Path3 childSegment in _ChildSegments)
                {
                    childSegment.Translate(offset);
                }
                break;
        }
    }

    /// <summary>
    /// Replaces nested compound children with their own children, in order, so [A, [B, [C, D]], E]
    /// becomes [A, B, C, D, E]; line and curve paths are left as they are.
    /// </summary>
    public void FlattenHierarchy()
    {
        if (_Mode != PathMode.CompoundPath)
            return;

        bool desiresFlattening = false;
        foreach(Path3 childSegment in _ChildSegments)
        {
            if (childSegment._Mode == PathMode.CompoundPath)
            {
                desiresFlattening = true;
                break;
            }
        }
        // When there is no compound child, the existing list object is kept; otherwise a new list
        // replaces it.
        if (!desiresFlattening)
            return;

        List<Path3> flattenedChildSegments = new List<Path3>();
        foreach(Path3 childSegment in _ChildSegments)
        {
            if(childSegment._Mode == PathMode.CompoundPath)
            {
                // Flattening the child first leaves no compound entries in its list, so one pass
                // splices every level.
                childSegment.FlattenHierarchy();
                foreach (Path3 flattenedSegment in childSegment._ChildSegments)
                {
                    // Grandchildren are moved by reference rather than copied, so the flattened
                    // child and this path then share those objects.
                    flattenedChildSegments.Add(flattenedSegment);
                }
                continue;
            }
            flattenedChildSegments.Add(childSegment);
        }
        _ChildSegments = flattenedChildSegments;
    }
}
