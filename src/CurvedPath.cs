/*
 * Defines a single quadratic Bézier segment from start to end, pulled toward one control point and
 * evaluated in closed form. Each setter marks the Spline base dirty, so the sampled length is
 * recomputed on next use.
 */
using UnityEngine;


internal class CurvedPath : Spline
{
	private Vector3 start = new Vector3(0, 0, 0);
	private Vector3 end = new Vector3(0, 0, 0);
	private Vector3 bezier = new Vector3(0, 0, 0);

	public CurvedPath()
	{
	}

	public CurvedPath(Vector3 start, Vector3 end, Vector3 bezier)
	{
		setStart(start);
		setEnd(end);
		setBezier(bezier);
	}

	public void setStart(Vector3 start)
	{
		this.start = start;
		dirty = true;
	}

	public void setBezier(Vector3 bezier)
	{
		this.bezier = bezier;
		dirty = true;
	}

	public void setEnd(Vector3 end)
	{
		this.end = end;
		dirty = true;
	}

	public override Vector3 GetEnd()
	{
		return end;
	}

	public override Vector3 GetStart()
	{
		return start;
	}

	/// <summary>
	/// The index is ignored because there is only one control point.
	/// </summary>
	public override Vector3 GetControl(int index)
	{
		return bezier;
	}

	public override int GetControlCount()
	{
		return 1;
	}

	public override Vector3 CalcPositionAtOffset(float offset)
	{
		// Uses the quadratic Bézier (1-t)²·start + 2(1-t)t·bezier + t²·end. Example: start
		// (0,0,0), bezier (1,2,0), end (2,0,0) and t 0.5 give (1,1,0).
		float u = (1f - offset);
		float uu = u * u;
		float tt = offset * offset;
		float _2ut = 2f * u * offset;
		Vector3 position = Vector3.zero;
		position.x = uu * start.x + _2ut * bezier.x + tt * end.x;
		position.y = uu * start.y + _2ut * bezier.y + tt * end.y;
		position.z = uu * start.z + _2ut * bezier.z + tt * end.z;
		return position;
	}

	public override Vector3 CalcTangentAtOffset(float offset)
	{
		Vector3 direction = Vector3.zero;
		// Takes the difference of the two lerped legs, which is half the curve's derivative;
		// normalizing keeps only the direction.
		direction.x = bezier.x + (end.x - bezier.x) * offset - (start.x + (bezier.x - start.x) * offset);
		direction.y = bezier.y + (end.y - bezier.y) * offset - (start.y + (bezier.y - start.y) * offset);
		direction.z = bezier.z + (end.z - bezier.z) * offset - (start.z + (bezier.z - start.z) * offset);
		return direction.normalized;
	}

}
