/*
 * Screen label for a village: one of three looks chosen from the village's tags, its unit count, a
 * quest button and an embedded pillage sublabel. Bind always clears the previous binding, stores
 * the village and its offered quest and binds the sublabel to the village's point of interest;
 * RefreshContent redraws everything from that state. Clicking selects and centres the village, the
 * quest button opens the quest screen with the stored quest, and destruction unbinds.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class VillageLabel : MonoBehaviour
{
	public Village Village { get; private set; }

	public AgeTransform AgeTransform;

	public AgePrimitiveImage FrameAndBackgroundImage;

	public AgePrimitiveLabel UnitNumber;

	public AgePrimitiveImage HostileVillageIcon;

	public AgePrimitiveImage PacifiedVillageIcon;

	public AgePrimitiveImage DestroyedVillageIcon;

	public AgePrimitiveImage FactionVillageIcon;

	public AgeControlButton QuestButton;

	public AgePrimitiveImage ConvertedIcon;

	public AgePrimitiveImage PinLine;

	public AgeControlButton SelectionButton;

	public Vector2 WantedPosition;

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

	/// <summary>
	/// Distance from the label's left edge to the pin line, so the layer panel places the pin line
	/// over the anchor point.
	/// </summary>
	public float LeftOffset
	{
		get
		{
			return this.PinLine.AgeTransform.X;
		}
	}

	/// <summary>
	/// True when the Width by Height rectangle at WantedPosition overlaps the screen at all, edges
	/// included.
	/// </summary>
	public bool IsInScreen
	{
		get
		{
			return this.WantedPosition.x + this.Width >= 0f && this.WantedPosition.x <= Screen.width && this.WantedPosition.y + this.AgeTransform.Height >= 0f && this.WantedPosition.y <= Screen.height;
		}
	}

	/// <summary>
	/// Quest offered by this village, or null; it only controls the quest button and what that
	/// button opens.
	/// </summary>
	private Quest QuestGiven { get; set; }

	public void Bind(Village village, Quest questGiven, IGuiService guiService)
	{
		this.Unbind();
		this.Village = village;
		this.QuestGiven = questGiven;
		this.PillageSubLabel.Bind(this.Village.PointOfInterest, guiService);
	}

	public void Unbind()
	{
		PillageSubLabel.Unbind();
		this.Village = null;
		this.QuestGiven = null;
	}

	public void RefreshContent()
	{
		if (this.Village == null)
		{
			return;
		}
		this.SelectionButton.AgeTransform.Enable = true;
		// Pacified villages hide the unit count and hostile icon; the pacified icon is shown if
		// the point still has an improvement, otherwise the destroyed icon.
		if (this.Village.SimulationObject.Tags.Contains(Village.PacifiedVillage))
		{
			this.UnitNumber.AgeTransform.Visible = false;
			this.HostileVillageIcon.AgeTransform.Visible = false;
			if (this.Village.PointOfInterest.PointOfInterestImprovement != null)
			{
				this.PacifiedVillageIcon.AgeTransform.Visible = true;
				this.DestroyedVillageIcon.AgeTransform.Visible = false;
			}
			else
			{
				this.PacifiedVillageIcon.AgeTransform.Visible = false;
				this.DestroyedVillageIcon.AgeTransform.Visible = true;
			}
			this.FactionVillageIcon.AgeTransform.Visible = false;
			this.ConvertedIcon.AgeTransform.Visible = false;
			// Colours and tooltip follow the empire of the region's city, falling back to white
			// and the free tooltips when the region has no city.
			if (this.Village.Region.City != null)
			{
				this.PacifiedVillageIcon.TintColor = this.Village.Region.City.Empire.Color;
				this.DestroyedVillageIcon.TintColor = this.Village.Region.City.Empire.Color;
				this.FrameAndBackgroundImage.TintColor = this.Village.Region.City.Empire.Color;
				this.PinLine.TintColor = this.Village.Region.City.Empire.Color;
				if (this.Village.PointOfInterest.PointOfInterestImprovement != null)
				{
					this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillagePacifiedOwnedTooltip";
				}
				else
				{
					this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillageDestroyedOwnedTooltip";
				}
			}
			else
			{
				this.PacifiedVillageIcon.TintColor = Color.white;
				this.DestroyedVillageIcon.TintColor = Color.white;
				this.FrameAndBackgroundImage.TintColor = Color.white;
				this.PinLine.TintColor = Color.white;
				if (this.Village.PointOfInterest.PointOfInterestImprovement != null)
				{
					this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillagePacifiedFreeTooltip";
				}
				else
				{
					this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillageDestroyedFreeTooltip";
				}
			}
		}
		else
		{
			// A converted village shows its units with the converter's faction logo and colours;
			// with no converter the tints go white and the faction icon keeps its previous image
			// and tint.
			bool converted = this.Village.SimulationObject.Tags.Contains(Village.ConvertedVillage);
			if (converted)
			{
				this.UnitNumber.AgeTransform.Visible = true;
				this.HostileVillageIcon.AgeTransform.Visible = false;
				this.PacifiedVillageIcon.AgeTransform.Visible = false;
				this.DestroyedVillageIcon.AgeTransform.Visible = false;
				this.ConvertedIcon.AgeTransform.Visible = true;
				this.FactionVillageIcon.AgeTransform.Visible = true;
				this.UnitNumber.Text = this.Village.UnitsCount.ToString();
				if (this.Village.Converter != null)
				{
					GuiEmpire guiEmpire = new GuiEmpire(this.Village.Converter);
					this.ConvertedIcon.TintColor = guiEmpire.Color;
					this.FrameAndBackgroundImage.TintColor = guiEmpire.Color;
					this.PinLine.TintColor = guiEmpire.Color;
					this.FactionVillageIcon.TintColor = guiEmpire.Color;
					this.FactionVillageIcon.Image = guiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.LogoSmall, false);
				}
				else
				{
					this.ConvertedIcon.TintColor = UnityEngine.Color.white;
					this.FrameAndBackgroundImage.TintColor = UnityEngine.Color.white;
					this.PinLine.TintColor = UnityEngine.Color.white;
				}
				this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillageConvertedTooltip";
			}
			else
			{
				// Neither pacified nor converted counts as hostile, tinted with the village's own
				// empire colour.
				this.UnitNumber.AgeTransform.Visible = true;
				this.HostileVillageIcon.AgeTransform.Visible = true;
				this.PacifiedVillageIcon.AgeTransform.Visible = false;
				this.DestroyedVillageIcon.AgeTransform.Visible = false;
				this.ConvertedIcon.AgeTransform.Visible = false;
				this.FactionVillageIcon.AgeTransform.Visible = false;
				this.UnitNumber.Text = this.Village.UnitsCount.ToString();
				this.FrameAndBackgroundImage.TintColor = this.Village.Empire.Color;
				this.PinLine.TintColor = this.Village.Empire.Color;
				this.SelectionButton.AgeTransform.AgeTooltip.Content = "%VillageHostileTooltip";
			}
		}

		// The pillage sublabel is shown and refreshed only while the point is pillaged or being
		// pillaged; otherwise it is just hidden.
		bool pillaging = this.Village.PointOfInterest.ArmyPillaging.IsValid;
		bool pillaged = this.Village.PointOfInterest.SimulationObject.Tags.Contains(DepartmentOfDefense.PillageStatusDescriptor);

		if (pillaged || pillaging)
		{
			PillageSubLabel.AgeTransform.Visible = true;
			PillageSubLabel.RefreshContent();
		}
		else
		{
			PillageSubLabel.AgeTransform.Visible = false;
		}

		this.QuestButton.AgeTransform.Visible = (this.QuestGiven != null);
	}

	private void OnDestroy()
	{
		// Drops the village, quest and sublabel binding when the object is destroyed.
		this.Unbind();
	}

	private void OnSelectVillageCB()
	{
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			// Does nothing when no view service is registered.
			service.SelectAndCenter(this.Village, true);
		}
	}

	private void OnClickQuestCB()
	{
		if (this.QuestGiven != null)
		{
			IGuiService guiService = Services.GetService<IGuiService>();
			// The quest screen receives the quest as its only show parameter.
			guiService.GetGuiPanel<GameQuestScreen>().Show(new object[]
			{
				this.QuestGiven
			});
		}
	}

	/// <summary>
	/// Adds a cursor key named after this type while hovered; leave removes the same key, so the
	/// two callbacks must stay paired.
	/// </summary>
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
