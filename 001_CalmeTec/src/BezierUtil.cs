/*
 * Evaluates, differentiates and subdivides quadratic (one control point) and cubic (two control
 * points) Bézier curves in Bernstein form for Path3. Split and GetSubSection use de Casteljau
 * lerps, so the pieces they return trace the same points as the original curve over the chosen
 * range.
 */
using UnityEngine;

public static class BezierUtil
{
    public static Vector3 GetPosition(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, float t)
    {
        return (1f - t) * (1f - t) * startPoint
            + 2f * (1f - t) * t * controlPoint
            + t * t * endPoint;
    }

    public static Vector3 GetPosition(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint, float t)
    {
        float oneMinusT = 1f - t;

        return Mathf.Pow(oneMinusT, 3f) * startPoint
            + 3f * oneMinusT * oneMinusT * t * controlPoint0
            + 3f * oneMinusT * t * t * controlPoint1
            + Mathf.Pow(t, 3f) * endPoint;
    }

    /// <summary>
    /// Returns half the true derivative because the factor 2 is dropped; the direction is
    /// unchanged, and Path3 only uses it normalized.
    /// </summary>
    public static Vector3 GetDerivative(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, float t)
    {
        return (1f - t) * (controlPoint - startPoint)
            + t * (endPoint - controlPoint);
    }

    /// <summary>
    /// Returns a third of the true cubic derivative, so only its direction is meaningful, which is
    /// all Path3 uses.
    /// </summary>
    public static Vector3 GetDerivative(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint, float t)
    {
        return (1f - t) * (1f - t) * (controlPoint0 - startPoint)
            + 2f * (1f - t) * t * (controlPoint1 - controlPoint0)
            + t * t * (endPoint - controlPoint1);
    }

    /// <summary>
    /// At t = 0.5 with start (0,0,0), control (2,2,0) and end (4,0,0), the split point is (2,1,0),
    /// the first control is (1,1,0) and the second control is (3,1,0).
    /// </summary>
    public static void Split(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, float t,
        out Vector3 splitPoint, out Vector3 firstControlPoint, out Vector3 secondControlPoint)
    {
        splitPoint = GetPosition(startPoint, controlPoint, endPoint, t);
        firstControlPoint = Vector3.Lerp(startPoint, controlPoint, t);
        secondControlPoint = Vector3.Lerp(controlPoint, endPoint, t);
    }

    public static void Split(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint, float t,
        out Vector3 splitPoint, out Vector3 firstControlPoint0, out Vector3 firstControlPoint1, out Vector3 secondControlPoint0, out Vector3 secondControlPoint1)
    {
        splitPoint = GetPosition(startPoint, controlPoint0, controlPoint1, endPoint, t);
        Vector3 q1 = Vector3.Lerp(controlPoint0, controlPoint1, t); // Could use splitPoint - derivative instead that takes the same amounts of computation but we wouldn't get the smooth interpolation anymore
        firstControlPoint0 = Vector3.Lerp(startPoint, controlPoint0, t);
        // This second-level lerp gives the last control point of the first half, and
        // secondControlPoint0 mirrors it for the second half.
        firstControlPoint1 = Vector3.Lerp(firstControlPoint0, q1, t);
        secondControlPoint1 = Vector3.Lerp(controlPoint1, endPoint, t);
        secondControlPoint0 = Vector3.Lerp(q1, secondControlPoint1, t);
    }

    /// <summary>
    /// Splits at endT to get the left piece (startPoint, xt1, sectionEndPoint), then re-splits that
    /// piece at startT / endT and keeps its right half; for example, startT 0.25 and endT 0.5 cut
    /// the left piece at 0.5.
    /// </summary>
    public static void GetSubSection(Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint, float startT, float endT,
        out Vector3 sectionStartPoint, out Vector3 sectionControlPoint, out Vector3 sectionEndPoint)
    {
        sectionStartPoint = GetPosition(startPoint, controlPoint, endPoint, startT);
        sectionEndPoint = GetPosition(startPoint, controlPoint, endPoint, endT);
        Vector3 xt1 = Vector3.Lerp(startPoint, controlPoint, endT);
        if (endT == 0f) // Shouldn't happen anyways because in this case startT and endT would have to be 0
        {
            // Here the section is a single point, so the control point is placed on it.
            sectionControlPoint = sectionStartPoint;
        }
        else
        {
            sectionControlPoint = Vector3.Lerp(xt1, sectionEndPoint, startT / endT);
        }
    }

    /// <summary>
    /// Uses the same two-stage cut as the quadratic version: xt1 and xt2 are the left piece's
    /// control points at endT, and the last two lines take the right part of that piece at startT /
    /// endT, which divides by endT.
    /// </summary>
    public static void GetSubSection(Vector3 startPoint, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 endPoint, float startT, float endT,
        out Vector3 sectionStartPoint, out Vector3 sectionControlPoint0, out Vector3 sectionControlPoint1, out Vector3 sectionEndPoint)
    {
        sectionStartPoint = GetPosition(startPoint, controlPoint0, controlPoint1, endPoint, startT);
        sectionEndPoint = GetPosition(startPoint, controlPoint0, controlPoint1, endPoint, endT);
        Vector3 xt1 = Vector3.Lerp(startPoint, controlPoint0, endT); // Could use sectionStartPoint - derivative instead that takes the same amounts of computation but we wouldn't get the smooth interpolation anymore
        Vector3 xt2 = Vector3.Lerp(xt1, Vector3.Lerp(controlPoint0, controlPoint1, endT), endT);
        sectionControlPoint1 = Vector3.Lerp(xt2, sectionEndPoint, startT / endT);
        sectionControlPoint0 = Vector3.Lerp(Vector3.Lerp(xt1, xt2, startT / endT), sectionControlPoint1, startT / endT);
    }
}
