/*
 * Builds a smooth path through a list of control points by chaining quadratic CurvedPath segments,
 * and gives the position and tangent at a fraction of the whole path's length. The setters only
 * mark the path dirty. The next evaluation calls Update, which rebuilds the segments in SetSplits
 * and then lets the Spline base resample the total length. Each segment runs from the previous
 * segment's end to the midpoint between its control point and the next one, so neighbouring
 * segments meet at those midpoints. A global fraction becomes a distance, the cumulative
 * splitLengths table picks the segment that covers it, and that segment is evaluated at a local
 * fraction.
 */
using UnityEngine;


internal class BezierPath : Spline {
    /// <summary>
    /// Holds one control point per segment, so the array length fixes the number of segments.
    /// </summary>
    private Vector3[] beziers;
    private Vector3 start = Vector3.zero, end = Vector3.zero;
    private CurvedPath[] splitCurvedPaths;
    /// <summary>
    /// splitLengths[i] is the path length before segment i; splitLength is the total once SetSplits
    /// has finished.
    /// </summary>
    private float[] splitLengths;
    private float splitLength;
    /// <summary>
    /// Start, end and every control point begin at the origin until the setters place them.
    /// </summary>
    public BezierPath(int controlPointsCount) {
        beziers = new Vector3[controlPointsCount];
        for (int i = 0; i < controlPointsCount; i++)
            beziers[i] = Vector3.zero;
    }
    public BezierPath(Vector3 start, Vector3 end, Vector3[] beziers) {
        SetStart(start);
        SetEnd(end);
        // Copies the caller's array element by element, so later changes to that array do not
        // reach this path.
        this.beziers = new Vector3[beziers.Length];
        for (int i = 0; i < beziers.Length; i++)
            this.beziers[i] = beziers[i];
    }
    public void SetStart(Vector3 start) {
        this.start = start;
        dirty = true;
    }
    public void SetEnd(Vector3 end) {
        this.end = end;
        dirty = true;
    }
    public void SetControl(int index, Vector3 position) {
        beziers[index] = position;
        dirty = true;
    }

    public override Vector3 GetEnd() {
        return end;
    }

    public override Vector3 GetStart() {
        return start;
    }

    public override Vector3 GetControl(int index) {
        return beziers[index];
    }

    public override int GetControlCount() {
        return beziers.Length;
    }

    public override Vector3 CalcPositionAtOffset(float offset) {
        Vector3 writeOffsetVector = Vector3.zero;
        Vector3 writeTangentVector = Vector3.zero;
        CalcCurveBezierFast(ref writeOffsetVector, ref writeTangentVector, offset);
        return writeOffsetVector;
    }

    public override Vector3 CalcTangentAtOffset(float offset) {
        Vector3 writeOffsetVector = Vector3.zero;
        Vector3 writeTangentVector = Vector3.zero;
        CalcCurveBezierFast(ref writeOffsetVector, ref writeTangentVector, offset);
        return writeTangentVector;
    }

    public void CalcPositionAndTangentAtOffset(float offset, ref Vector3 writeOffsetVector, ref Vector3 writeTangentVector) {
        CalcCurveBezierFast(ref writeOffsetVector, ref writeTangentVector, offset);
    }

    /// <summary>
    /// SetSplits must run before base.Update, because the base samples CalcPositionAtOffset, which
    /// reads the segments. The base clears dirty before it samples, so the nested Update call made
    /// through CalcCurveBezierFast does no work.
    /// </summary>
    protected override void Update() {
        if (dirty) {
            SetSplits();
        }
        base.Update();
    }

    private void CalcCurveBezierFast(ref Vector3 position, ref Vector3 direction, float percentage) {
        Update();
        // Fractions outside 0..1 are clamped, so evaluation stays between the path's ends.
        percentage = Mathf.Clamp01(percentage);
        if (beziers.Length == 1) {
            position = splitCurvedPaths[0].CalcPositionAtOffset(percentage);
            direction = splitCurvedPaths[0].CalcTangentAtOffset(percentage);
            return;
        }

        // Example: segments of length 3 and 5 give splitLengths {0, 3} and splitLength 8. A
        // percentage of 0.5 gives unitDis 4, which falls in segment 1 with local fraction (4 - 3)
        // / (8 - 3) = 0.2.
        float unitDis = percentage * splitLength;

        for (int i = 0; i < splitLengths.Length; i++) {
            float end = splitLength;
            if (i < splitLengths.Length - 1) {
                end = splitLengths[i + 1];
            }
            // A distance exactly on a boundary matches the earlier segment first. The local
            // fraction is linear in the segment's curve parameter, not in its arc length.
            if (unitDis >= splitLengths[i] && unitDis <= end) {
                float sPercentage = 0.0f;
                if (i == 0) {
                    if (splitLengths.Length == i + 1) {
                        sPercentage = unitDis / (splitLength);
                    } else {
                        sPercentage = unitDis / (splitLengths[i + 1]);
                    }
                } else
                if (splitLengths.Length == i + 1) {
                    sPercentage = (unitDis - splitLengths[i]) / (splitLength - splitLengths[i]);
                } else {
                    sPercentage = (unitDis - splitLengths[i]) / (splitLengths[i + 1] - splitLengths[i]);
                }
                position = splitCurvedPaths[i].CalcPositionAtOffset(sPercentage);
                direction = splitCurvedPaths[i].CalcTangentAtOffset(sPercentage);
                return;
            }
        }
    }

    private void SetSplits() {
        Vector3 startTemp = Vector3.zero, endTemp = Vector3.zero;


        if (splitCurvedPaths == null || splitCurvedPaths.Length != beziers.Length) {
            splitCurvedPaths = new CurvedPath[beziers.Length];
            splitLengths = new float[beziers.Length];
        }

        if (beziers.Length == 1) {
            SetSplitCurvedPathsForIndex(0, start, end, beziers[0]);
            splitCurvedPaths[0] = new CurvedPath(start, end, beziers[0]);
            return;
        }

        splitLength = 0;
        // endTemp becomes the midpoint of control points i and i + 1; for example (0,0,0) and
        // (2,0,0) give (1,0,0).
        for (int i = 0; i < splitCurvedPaths.Length - 1; i++) {
            endTemp = beziers[i + 1];
            endTemp -= beziers[i];
            endTemp *= 0.5f;
            endTemp += beziers[i];
            if (i == 0) {
                splitLengths[i] = 0;
                SetSplitCurvedPathsForIndex(i, start, endTemp, beziers[i]);
            } else {
                splitLengths[i] = splitLength;
                // Starting at the previous segment's end keeps the chain continuous.
                startTemp = splitCurvedPaths[i - 1].GetEnd();
                SetSplitCurvedPathsForIndex(i, startTemp, endTemp, beziers[i]);
            }
            splitLength += splitCurvedPaths[i].GetLength();
        }

        // Records the length before the last segment, then closes the chain from the previous
        // midpoint to the path end, using the final control point.
        splitLengths[splitLengths.Length - 1] = splitLength;
        startTemp = splitCurvedPaths[splitCurvedPaths.Length - 2].GetEnd();
        SetSplitCurvedPathsForIndex(splitCurvedPaths.Length - 1, startTemp, end, beziers[beziers.Length - 1]);
        splitLength += splitCurvedPaths[splitCurvedPaths.Length - 1].GetLength();
    }

    /// <summary>
    /// Reuses an existing segment through its setters, which mark it dirty, and allocates only when
    /// the slot is empty.
    /// </summary>
    private void SetSplitCurvedPathsForIndex(int sIndex, Vector3 sStart, Vector3 sEnd, Vector3 sBez) {
        if (splitCurvedPaths[sIndex] == null) {
            splitCurvedPaths[sIndex] = new CurvedPath(sStart, sEnd, sBez);
        } else {
            CurvedPath path = splitCurvedPaths[sIndex];
            path.setStart(sStart);
            path.setEnd(sEnd);
            path.setBezier(sBez);
        }
    }
}
