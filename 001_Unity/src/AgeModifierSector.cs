using UnityEngine;

/// <summary>
/// Opens or turns the sector of its element: its angles go from their start to their end values.
/// </summary>
public class AgeModifierSector : AgeModifier
{
	public float StartMinAngle;
	public float EndMinAngle;
	public float StartMaxAngle;
	public float EndMaxAngle = 360f;

	protected override void Apply(float ratio)
	{
		AgePrimitiveSector sector = this.GetComponent<AgePrimitiveSector>();
		if (sector != null)
		{
			sector.MinAngle = Mathf.Lerp(this.StartMinAngle, this.EndMinAngle, ratio);
			sector.MaxAngle = Mathf.Lerp(this.StartMaxAngle, this.EndMaxAngle, ratio);
		}
	}
}
