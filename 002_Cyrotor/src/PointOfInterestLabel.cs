/*
 * Screen label for a point of interest that shows only pillage information: it passes its binding
 * on to the embedded pillage sublabel, and shows and refreshes that sublabel only while the point
 * is pillaged or being pillaged. Mouse enter and leave add and remove a cursor key named after
 * this type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PointOfInterestLabel : MonoBehaviour
{
	public PointOfInterest PointOfInterest { get; private set; }
	public AgeTransform AgeTransform;
	public PillageSublabel PillageSubLabel;

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	public float LeftOffset
	{
		get
		{
			return this.Width * 0.5f;
		}
	}

	public void Bind(PointOfInterest pointOfInterest, IGuiService guiService)
	{
		if (this.PointOfInterest != null && this.PointOfInterest != pointOfInterest)
		{
			this.Unbind();
		}
		this.PointOfInterest = pointOfInterest;
		// The sublabel is bound again even when the point is unchanged, which keeps its cached
		// army.
		PillageSubLabel.Bind(this.PointOfInterest, guiService);
	}

	public void Unbind()
	{
		PillageSubLabel.Unbind();
		this.PointOfInterest = null;
	}

	public void RefreshContent()
	{
		if (this.PointOfInterest == null)
		{
			return;
		}

		bool pillaging = this.PointOfInterest.ArmyPillaging.IsValid;
		bool pillaged = this.PointOfInterest.SimulationObject.Tags.Contains(DepartmentOfDefense.PillageStatusDescriptor);

		if (pillaged || pillaging)
		{
			this.PillageSubLabel.AgeTransform.Visible = true;
			this.PillageSubLabel.RefreshContent();
		}
		else
		{
			// Hidden without a refresh, so the sublabel keeps its last drawn state.
			this.PillageSubLabel.AgeTransform.Visible = false;
		}
	}

	private void OnMouseEnterCB()
	{
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(service != null);
		service.AddKey(this.GetType().ToString());
	}

	private void OnMouseLeaveCB()
	{
		IMouseCursorService service = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(service != null);
		service.RemoveKey(this.GetType().ToString());
	}
}
