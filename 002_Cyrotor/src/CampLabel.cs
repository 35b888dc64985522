/*
 * Draws one camp's on-map label: an empire-tinted frame, the faction icon, the unit count, and a
 * pin line down to the camp. Bind stores the camp and a player repository, RefreshContent fills
 * the widgets from the camp, and OnSelectCampCB selects and centres it.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class CampLabel : MonoBehaviour
{
	public Camp Camp { get; private set; }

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
			return this.PinLine.AgeTransform.X;
		}
	}

	/// <summary>
	/// True when any part of the label's rectangle at WantedPosition overlaps the screen. For
	/// example, x = -50 with width 80 still counts as on screen.
	/// </summary>
	public bool IsInScreen
	{
		get
		{
			return this.WantedPosition.x + this.Width >= 0f && this.WantedPosition.x <= Screen.width && this.WantedPosition.y + this.AgeTransform.Height >= 0f && this.WantedPosition.y <= Screen.height;
		}
	}

	/// <summary>
	/// Always unbinds first, then stores the repository that RefreshContent needs.
	/// </summary>
	public void Bind(Camp camp, IGuiPanelHelper helper)
	{
		this.Unbind();
		IGameService service = Services.GetService<IGameService>();
		this.playerControllerRepository = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		this.Camp = camp;
	}

	public void Unbind()
	{
		this.playerControllerRepository = null;
		this.Camp = null;
	}

	public void RefreshContent()
	{
		if (this.Camp == null)
		{
			return;
		}
		// Only the camp's owner can use the selection button.
		this.SelectionButton.AgeTransform.Enable = (this.Camp.Empire == this.playerControllerRepository.ActivePlayerController.Empire);
		this.UnitNumber.AgeTransform.Visible = true;
		this.FactionCampIcon.AgeTransform.Visible = true;
		this.FactionCampIcon.TintColor = this.Camp.Empire.Color;
		// The faction icon is looked up only while the image is empty. Once set, it is kept across
		// later refreshes and rebinds.
		if (this.FactionCampIcon.Image == null)
		{
			GuiEmpire guiEmpire = new GuiEmpire(this.Camp.Empire);
			this.FactionCampIcon.Image = guiEmpire.GuiFaction.GetImageTexture(GuiPanel.IconSize.LogoSmall, false);
		}
		this.UnitNumber.Text = this.Camp.UnitsCount.ToString();
		this.FrameAndBackgroundImage.TintColor = this.Camp.Empire.Color;
		this.PinLine.TintColor = this.Camp.Empire.Color;
		this.SelectionButton.AgeTransform.AgeTooltip.Content = "%CampLabelTooltip";
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	private void OnSelectCampCB()
	{
		IViewService service = Services.GetService<IViewService>();
		if (service != null)
		{
			service.SelectAndCenter(this.Camp, true);
		}
	}

	public AgeTransform AgeTransform;

	public AgePrimitiveImage FrameAndBackgroundImage;

	public AgePrimitiveLabel UnitNumber;

	public AgePrimitiveImage FactionCampIcon;

	public AgePrimitiveImage PinLine;

	public AgeControlButton SelectionButton;

	public Vector2 WantedPosition;

	public PillageSublabel PillageSubLabel;

	private IPlayerControllerRepositoryService playerControllerRepository;
}
