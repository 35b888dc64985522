using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The part of a terraform device's label that shows its charge: an arc filled as the device
/// charges up to activation (emptied as an army dismantles it) and the turns left until it
/// activates (or, while it is dismantled, until it is dismantled). The device's label binds and
/// refreshes it.
/// </summary>
public class DeviceSublabel : MonoBehaviour
{
	public AgeTransform AgeTransform;

	public AgePrimitiveSector ChargeSector;

	public AgePrimitiveImage DismantleIcon;

	public AgePrimitiveLabel TurnsLabel;

	/// <summary>
	/// Set by Bind and cleared by Unbind; while it is null, RefreshContent does nothing.
	/// </summary>
	public TerraformDevice Device { get; private set; }

	public void Bind(TerraformDevice device, IGuiService guiService)
	{
		if (this.Device != null && this.Device != device)
		{
			this.Unbind();
		}
		if (this.Device == null && device != null)
		{
			device.DismantleStatusChanged += this.Device_DismantleStatusChanged;
		}
		this.Device = device;
	}

	public void Unbind()
	{
		if (this.Device != null)
		{
			this.Device.DismantleStatusChanged -= this.Device_DismantleStatusChanged;
		}
		this.Device = null;
	}

	public void RefreshContent()
	{
		if (this.Device == null)
		{
			return;
		}
		bool dismantling = this.Device.DismantlingArmyGUID.IsValid;
		float chargesToActivate = this.Device.ChargesToActivate;
		float ratio = (chargesToActivate > 0f) ? Mathf.Clamp(this.Device.Charges / chargesToActivate, 0f, 1f) : 1f;
		if (this.ChargeSector != null)
		{
			this.ChargeSector.MaxAngle = Mathf.Round(ratio * 360f);
		}
		if (this.DismantleIcon != null)
		{
			this.DismantleIcon.AgeTransform.Visible = dismantling;
		}
		// A device that never gets there (no charge per turn, or no power to dismantle it) shows no
		// turns.
		int turns = dismantling ? this.Device.TurnsToDeactivate() : this.Device.TurnsToActivate();
		if (this.TurnsLabel != null)
		{
			this.TurnsLabel.AgeTransform.Visible = turns >= 0;
			this.TurnsLabel.Text = (turns >= 0) ? AgeLocalizer.Instance.LocalizeString("%TurnNumberFormat").Replace("$NumberOfTurns", turns.ToString()) : string.Empty;
		}
	}

	private void Device_DismantleStatusChanged(bool isDismantling)
	{
		this.RefreshContent();
	}
}
