/*
 * A bar sprite (HP, charge) whose width follows a ratio of the width it was laid out with.
 */
using UnityEngine;

public class UISprite_oya : UISprite
{
	/// <summary>
	/// Width at the first ratio set, taken as the full bar.
	/// </summary>
	private int fullWidth = -1;

	/// <summary>
	/// 0..1 of the full width.
	/// </summary>
	public float widthRatio
	{
		set
		{
			if (fullWidth < 0)
				fullWidth = width;
			width = Mathf.RoundToInt(fullWidth * Mathf.Clamp01(value));
		}
	}
}
