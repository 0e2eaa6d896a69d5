/*
 * Serves as the abstract base for curves: it approximates arc length by sampling 21 points at
 * offset steps of 0.05 and caches the cumulative lengths until a subclass sets dirty again.
 * GetLength and CalcOffsetAtDisplacement both run Update first, so they see the current geometry.
 */
using UnityEngine;


internal abstract class Spline
{
	private const int sampleCount = 21;
	private const float sampleInterval = 0.05f;

	protected bool dirty = true;
	private float length;
	private float[] lengthAtSample = new float[sampleCount];

	protected Spline()
	{
	}

	public abstract Vector3 GetStart();
	public abstract Vector3 GetEnd();
	public abstract Vector3 GetControl(int index);
    public abstract int GetControlCount();
	public abstract Vector3 CalcPositionAtOffset(float offset);
	public abstract Vector3 CalcTangentAtOffset(float offset);

	public float GetLength()
	{
		Update();
		return length;
	}

	public float CalcOffsetAtDisplacement(float displacement)
	{
		Update();

		if (displacement <= 0)
			return 0;
		if (displacement >= GetLength())
			return 1;

		int lowerSample = 0;
		float lowerLen = 0.0f;
		float upperLen = 0.0f;
		// Walks the samples until the cumulative length reaches displacement, then interpolates.
		// Example: lengthAtSample[1] = 2, [2] = 4 and displacement 3 give mix 0.5 and offset (2 -
		// 1 + 0.5) * 0.05 = 0.075.
		while (upperLen < displacement)
		{
			lowerSample++;
			lowerLen = upperLen;
			upperLen = lengthAtSample[lowerSample];
		}
		float mix = (displacement - lowerLen) / (upperLen - lowerLen);
		float offset = (lowerSample - 1 + mix) * sampleInterval;
		return offset;
	}

	protected virtual void Update()
	{
		if (!dirty)
			return;
		// Cleared before sampling, so re-entrant calls from CalcPositionAtOffset return at once.
		dirty = false;

		length = 0;
		float offset = 0.0f;
		Vector3 position = GetStart();
		lengthAtSample[0] = 0.0f;

		for (int i = 1; i < sampleCount; i++)
		{
			offset += sampleInterval;
			Vector3 nextPosition = CalcPositionAtOffset(offset);
			length += Vector3.Distance(position, nextPosition);
			lengthAtSample[i] = length;
			position = nextPosition;
		}
	}
}
