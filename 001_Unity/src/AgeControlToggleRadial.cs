/*
 * Limits a toggle's hit area to a ring sector: the cursor must be inside the control and, when
 * ReferenceSector is set, fall between its radii and its angles.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlToggleRadial : AgeControlToggle
{
	public AgePrimitiveSector ReferenceSector;

	public override bool Contains(Vector2 localCursorPos)
	{
		if (base.Contains(localCursorPos))
		{
			if (ReferenceSector != null)
			{
				// Shifted to the sector centre and divided by half its size, so radius 1 is the
				// sector's edge.
				localCursorPos.x	-= AgeTransform.X + ReferenceSector.AgeTransform.X + 0.5f * ReferenceSector.AgeTransform.Width;
				localCursorPos.y	-= AgeTransform.Y + ReferenceSector.AgeTransform.Y + 0.5f * ReferenceSector.AgeTransform.Height;

				localCursorPos.x	/= ReferenceSector.AgeTransform.Width * 0.5f;
				localCursorPos.y	/= ReferenceSector.AgeTransform.Height * 0.5f;

				float radius		= Mathf.Sqrt(localCursorPos.x * localCursorPos.x + localCursorPos.y * localCursorPos.y);

				if (radius >= ReferenceSector.MinRadius && radius <= ReferenceSector.MaxRadius)
				{
					// Angle from the negative y axis, negated for x < 0, in degrees; a point at x
					// = -1, y = 0 gives -90, which the wrap below turns into 270.
					float angleRad	= Mathf.Acos( -localCursorPos.y / radius); 
					if (localCursorPos.x < 0)
					{
						angleRad = -angleRad;
					}

					float angle		= angleRad * Mathf.Rad2Deg;

					// Standard case
					if (angle >= ReferenceSector.MinAngle && angle <= ReferenceSector.MaxAngle)
					{
						return true;
					}
					// Angle Wrapped
					else if (angle < 0)
					{
						angle		+= 360;
						if (angle >= ReferenceSector.MinAngle && angle <= ReferenceSector.MaxAngle)
						{
							return true;
						}
					}

					return false;
				}

				return false;
			}
			else
			{
				return AgeTransform.Position.Contains(localCursorPos);
			}
		}

		return false;
	}
}
