/*
 * Serializable snapshot of a stage: its move count, pin data and one BlockState per block, filled
 * by Capture and applied by Restore through each block's own CaptureState and RestoreState.
 */
using UnityEngine;
using System;

[Serializable]
public class GameStageStateData
{
	[Serializable]
	public class BlockState
	{
		public bool active;
		public float[] velocity = new float[2];
		public float angularVelocity;
		public float[] localPosition = new float[3];
		public float[] localRotation = new float[] { 0f, 0f, 0f, 1f };
		public float gravityScale;
	}

	public int movesCount;
	public float[][] pinsActive;
	private BlockState[] blockStates;

	// Capture all Plink blocks into serializable data.
	public void Capture(GamePlayBlock[] blocks)
	{
		// Reuses the array and its BlockState objects when the block count matches, so repeated
		// captures allocate nothing.
		if (this.blockStates == null ||
			blocks.Length != this.blockStates.Length)
		{
			this.blockStates = new BlockState[blocks.Length];
		}

		for (int b = 0,
				bMax = blocks.Length;
				b < bMax;
				b++)
		{
			BlockState blockState = this.blockStates[b];
			if (blockState == null)
			{
				blockState = new BlockState();
				this.blockStates[b] = blockState;
			}

			blocks[b].CaptureState(blockState);
		}
	}

	// Restore all Plink blocks from serializable data, returns 'false' if data doesn't match what was given.
	public bool Restore(GamePlayBlock[] blocks)
	{
		// Blocks must come in the same count and order as at capture; a count mismatch returns
		// false.
		if (this.blockStates == null ||
			blocks.Length != this.blockStates.Length)
		{
			return false;
		}

		for (int b = 0,
				bMax = blocks.Length;
				b < bMax;
				b++)
		{
			blocks[b].RestoreState(this.blockStates[b]);
		}

		return true;
	}

	public bool IsBlockActive(int index)
	{
		return this.blockStates[index].active;
	}
}
