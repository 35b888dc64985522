using UnityEngine;

/// <summary>
/// The band of a radial slider's spoke that takes clicks: a ring sector from MinAngle to MaxAngle
/// (degrees, 0 up, clockwise) and MinRadius to MaxRadius (fractions of the half-size). A click
/// keeps its radius in ClickedRadius and sends OnLineClickMethod to OnLineClickObject.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSliderLineRadial : AgeControl
{
	public float MinAngle;
	public float MaxAngle;
	public float MinRadius;
	public float MaxRadius = 1f;

	public GameObject OnLineClickObject;
	public string OnLineClickMethod = string.Empty;
	public string OnLineClickData = string.Empty;

	public float ClickedRadius { get; private set; }

	public override bool Contains(Vector2 localCursorPos)
	{
		float radius;
		return base.Contains(localCursorPos) && AgeControlSliderLineRadial.InSector(this.AgeTransform, localCursorPos, this.MinAngle, this.MaxAngle, this.MinRadius, this.MaxRadius, out radius);
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		if (mouseEventData.MouseButtonIndex == 0)
		{
			Rect position;
			this.AgeTransform.ComputeGlobalPosition(out position);
			Vector2 local = mouseEventData.Cursor - new Vector2(position.x - this.AgeTransform.X, position.y - this.AgeTransform.Y);
			float radius;
			AgeControlSliderLineRadial.InSector(this.AgeTransform, local, this.MinAngle, this.MaxAngle, this.MinRadius, this.MaxRadius, out radius);
			this.ClickedRadius = radius;
			if (this.OnLineClickObject != null && !string.IsNullOrEmpty(this.OnLineClickMethod))
			{
				this.OnLineClickObject.SendMessage(this.OnLineClickMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			}
		}

		base.MouseDown(mouseEventData);
	}

	/// <summary>
	/// Whether a point relative to the parent of the transform is in the ring sector of the
	/// transform's ellipse; gives its radius (1 at the ellipse).
	/// </summary>
	internal static bool InSector(AgeTransform ageTransform, Vector2 localCursorPos, float minAngle, float maxAngle, float minRadius, float maxRadius, out float radius)
	{
		float x = (localCursorPos.x - ageTransform.X - 0.5f * ageTransform.Width) / (ageTransform.Width * 0.5f);
		float y = (localCursorPos.y - ageTransform.Y - 0.5f * ageTransform.Height) / (ageTransform.Height * 0.5f);
		radius = Mathf.Sqrt(x * x + y * y);
		if (radius < minRadius || radius > maxRadius || radius == 0f)
		{
			return false;
		}

		float angle = Mathf.Acos(-y / radius) * Mathf.Rad2Deg;
		if (x < 0f)
		{
			angle = -angle;
		}

		return (angle >= minAngle && angle <= maxAngle) || (angle + 360f >= minAngle && angle + 360f <= maxAngle);
	}
}
