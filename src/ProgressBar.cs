using UnityEngine;

// Shows a value and its preview as fills between min and max.
public class ProgressBar : MonoBehaviour
{
	public tk2dClippedSprite bar;
	public tk2dClippedSprite preview;

	bool inverted;

	public void SetValues (float min, float max, float value, float previewValue)
	{
		bar.ClipRect = new Rect (0, 0, Fill (min, max, value), 1f);
		preview.ClipRect = new Rect (0, 0, Fill (min, max, previewValue), 1f);
	}

	// A lower value reads fuller.
	public void Invert ()
	{
		inverted = true;
	}

	float Fill (float min, float max, float value)
	{
		float fill = Mathf.Clamp01 ((value - min) / (max - min));
		return inverted ? 1f - fill : fill;
	}
}
