using UnityEngine;

/// <summary>
/// A button shaped as the ring sector of its ReferenceSector: only points in it click it.
/// </summary>
[ExecuteInEditMode]
public class AgeControlButtonRadial : AgeControlButton
{
	public AgePrimitiveSector ReferenceSector;

	public override bool Contains(Vector2 localCursorPos)
	{
		if (!base.Contains(localCursorPos))
		{
			return false;
		}

		if (this.ReferenceSector == null)
		{
			return true;
		}

		// The sector's transform is a child of the button: its parent space is the button's.
		Vector2 inButton = localCursorPos - new Vector2(this.AgeTransform.X, this.AgeTransform.Y);
		float radius;
		return AgeControlSliderLineRadial.InSector(this.ReferenceSector.AgeTransform, inButton, this.ReferenceSector.MinAngle, this.ReferenceSector.MaxAngle, this.ReferenceSector.MinRadius, this.ReferenceSector.MaxRadius, out radius);
	}
}
