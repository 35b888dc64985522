/*
 * Fills one UI line about a hit army from an ArmyHitInfo and passes show-location clicks on to a
 * client object; RefreshContent must run with non-null info before either callback, because both
 * callbacks send through the stored client.
 */
using UnityEngine;

public class ArmyHitLine : MonoBehaviour
{
	public AgePrimitiveLabel ArmyTitle;
	public AgeTransform ShowLocationAttackerButton;
	public AgeTransform DestroyedArmyIcon;

	private GameObject selectionClient;

	public WorldPosition ArmyWorldPosition
	{
		get;
		private set;
	}

	public WorldPosition AttackerWorldPosition
	{
		get;
		private set;
	}

	public void RefreshContent(ArmyHitInfo armyInfo, GameObject client)
	{
		// A null info leaves the client, positions and title from the previous refresh unchanged.
		if (armyInfo != null)
		{
			this.selectionClient = client;
			this.ArmyWorldPosition = armyInfo.ArmyPosition;
			this.AttackerWorldPosition = armyInfo.AttackerPosition;
			if (armyInfo.ArmyUnitCount == 0)
			{
				this.DestroyedArmyIcon.Visible = true;
				// With zero units left, the icon shows and the title starts past the icon's right
				// edge plus its margin, so the text does not overlap it.
				this.ArmyTitle.AgeTransform.PixelMarginLeft = this.DestroyedArmyIcon.X + this.DestroyedArmyIcon.Width + this.DestroyedArmyIcon.PixelMarginRight;
			}
			else
			{
				this.DestroyedArmyIcon.Visible = false;
				this.ArmyTitle.AgeTransform.PixelMarginLeft = this.DestroyedArmyIcon.PixelMarginRight;
			}
			// The localized template's $ArmyName and $ArmyUnitCount placeholders are replaced with
			// this army's values.
			this.ArmyTitle.Text = AgeLocalizer.Instance.LocalizeString("%ArmyDrownedLineTitle").Replace("$ArmyName", armyInfo.ArmyName).Replace("$ArmyUnitCount", armyInfo.ArmyUnitCount.ToString());
		}
	}

	private void OnShowLocationArmyCB()
	{
		// SendMessage invokes OnShowLocation on the client's components, passing the army
		// position.
		this.selectionClient.SendMessage("OnShowLocation", this.ArmyWorldPosition);
	}

	private void OnShowLocationAttackerCB()
	{
		this.selectionClient.SendMessage("OnShowLocation", this.AttackerWorldPosition);
	}
}
