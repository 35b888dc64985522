/*
 * Provides the shared behavior of notification panels. It shows a GuiNotification paired with a
 * NotificationItem and hooks the notification's Open and Visible changes, so that closing it
 * elsewhere hides the panel; hiding undoes that wiring. Loading creates the dismiss, minimize and
 * auto-popup controls from prefabs when the panel lacks them, and game load and unload take and
 * release the shared background texture. Subclasses bind the toggle to their own setting and
 * extend OnShow to fill their content after the base call.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelBase : GuiPanel
{
	public delegate void DisplayDelegate(NotificationPanelBase notificationPanel);

	public const string NotificationBackgroundImage = "Gui/DynamicBitmaps/Notifications/NotificationBackground";

	/// <summary>
	/// Show sets this to the panel being shown, and OnHide resets it to null at its start,
	/// whichever panel is hiding.
	/// </summary>
	public static NotificationPanelBase OpenedPanel;

	public static bool FirstOpening;

	public AgeTransform MainPanel;

	public AgePrimitiveImage MainPanelBackground;

	public AgePrimitiveImage TitleBackground;

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Icon;

	public AgePrimitiveImage ImmersiveImage;

	protected AgeControlButton dismissButton;

	protected AgeControlButton minimizeButton;

	protected AgeControlToggle autoPopupToggle;

	protected GuiNotification guiNotification;

	protected IGuiNotificationService guiEventService;

	protected IGuiNotificationSettingsService guiNotificationSettingsService;

	protected NotificationItem notificationItem;

	/// <summary>
	/// Returns the dismiss button only while it exists and is enabled and visible; otherwise
	/// callers get null and have no default button.
	/// </summary>
	public virtual AgeControlButton DefaultAcceptationButton
	{
		get
		{
			if (dismissButton != null && dismissButton.AgeTransform != null && dismissButton.AgeTransform.Enable && dismissButton.AgeTransform.Visible)
			{
				return dismissButton;
			}
			return null;
		}
	}

	public event DisplayDelegate OnShowEvent;

	public event DisplayDelegate OnHideEvent;

	/// <summary>
	/// A visible panel asked to show a different notification refreshes instead of running the full
	/// show; showing while hidden, or showing the same notification again, goes through the base
	/// Show. parameters must hold at least one element, since index 0 is read before any length
	/// check.
	/// </summary>
	public override void Show(params object[] parameters)
	{
		GuiNotification guiNotification = parameters[0] as GuiNotification;
		if (base.IsVisible && guiNotification != this.guiNotification)
		{
			Refresh(parameters);
		}
		else
		{
			base.Show(parameters);
		}
		OpenedPanel = this;
	}

	/// <summary>
	/// Only sets the tooltip from the toggle's current state; overrides load that state from their
	/// own setting.
	/// </summary>
	protected virtual void DefineAutoPopupStatus()
	{
		if (autoPopupToggle.State)
		{
			autoPopupToggle.AgeTransform.AgeTooltip.Content = "%AutoPopupOnDescription";
		}
		else
		{
			autoPopupToggle.AgeTransform.AgeTooltip.Content = "%AutoPopupOffDescription";
		}
	}

	protected virtual void OnSwitchAutoPopupCB(GameObject obj)
	{
	}

	/// <summary>
	/// Plays the hide sound of the event's GUI element when it has a non-empty one. The handlers
	/// added in OnShow are then removed before Open is cleared, so GuiEvent_OpenChange is not
	/// reached if clearing Open raises OpenChange.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		OpenedPanel = null;
		if (guiNotification != null)
		{
			if (guiNotification.RaisedEvent != null)
			{
				GuiElement guiElement = null;
				ExtendedGuiElement extendedGuiElement = null;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.RaisedEvent.EventName, out guiElement))
				{
					extendedGuiElement = (guiElement as ExtendedGuiElement);
					if (extendedGuiElement != null && extendedGuiElement.Sounds != null && extendedGuiElement.Sounds[GuiNotification.OnHide] != string.Empty)
					{
						AgeAudio.AgeAudioInterface.PlaySound(extendedGuiElement.Sounds[GuiNotification.OnHide]);
					}
				}
			}
			guiNotification.OpenChange -= GuiEvent_OpenChange;
			guiNotification.VisibleChange -= GuiEvent_VisibleChange;
			guiNotification.Open = false;
			guiNotification = null;
		}
		notificationItem = null;
		MainPanel.StartAllModifiers(false, false);
		// Listeners are told before the base hide coroutine runs.
		if (this.OnHideEvent != null)
		{
			this.OnHideEvent(this);
		}
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		guiEventService = Services.GetService<IGuiNotificationService>();
		guiNotificationSettingsService = Services.GetService<IGuiNotificationSettingsService>();
		// Each control is built only when absent, and the created controls send their activation
		// to this panel's game object.
		if (dismissButton == null)
		{
			GameObject dismissButtonPrefab = Resources.Load("Gui/PanelFeatures/Notifications/DismissButtonPrefab") as GameObject;
			AgeTransform dismissButtonTransform = MainPanel.InstanciateChild(dismissButtonPrefab.transform, "4DismissButton");
			dismissButtonTransform.Init();
			dismissButton = dismissButtonTransform.GetComponent<AgeControlButton>();
			dismissButton.OnActivateObject = base.gameObject;
		}
		if (minimizeButton == null)
		{
			GameObject minimizeButtonPrefab = Resources.Load("Gui/PanelFeatures/Notifications/MinimizeButtonPrefab") as GameObject;
			AgeTransform minimizeButtonTransform = MainPanel.InstanciateChild(minimizeButtonPrefab.transform, "5MinimizeButton");
			minimizeButtonTransform.Init();
			minimizeButton = minimizeButtonTransform.GetComponent<AgeControlButton>();
			minimizeButton.OnActivateObject = base.gameObject;
		}
		if (autoPopupToggle == null)
		{
			GameObject autoPopupTogglePrefab = Resources.Load("Gui/PanelFeatures/Notifications/AutoPopupTogglePrefab") as GameObject;
			AgeTransform autoPopupToggleTransform = Title.AgeTransform.GetParent().InstanciateChild(autoPopupTogglePrefab.transform, "3AutoPopupToggle");
			autoPopupToggleTransform.Init();
			// The title's parent is enabled so the toggle placed beside the title can be shown.
			Title.AgeTransform.GetParent().Enable = true;
			autoPopupToggle = autoPopupToggleTransform.GetComponent<AgeControlToggle>();
			autoPopupToggle.OnSwitchObject = base.gameObject;
		}
		// Alignment runs after the buttons are created, so aligners among the children see them.
		ButtonAligner[] buttonAligners = GetComponentsInChildren<ButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		if (MainPanelBackground != null)
		{
			MainPanelBackground.Image = AgeManager.Instance.FindDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground", false);
			MainPanelBackground.StretchMode = AgeImageStretchMode.Tile;
			MainPanelBackground.TintColor = Color.white;
		}
	}

	protected void OnMinimizeCB(GameObject obj)
	{
		Hide(false);
	}

	/// <summary>
	/// Hides the panel at once and stops in three cases: fewer than two parameters, parameters[0]
	/// not being a GuiNotification with a raised event, or parameters[1] not being a
	/// NotificationItem. Subclasses check both fields again after this returns.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (parameters.Length < 2)
		{
			Hide(true);
			yield break;
		}
		guiNotification = (parameters[0] as GuiNotification);
		if (guiNotification == null || guiNotification.RaisedEvent == null)
		{
			Hide(true);
			yield break;
		}
		DefineAutoPopupStatus();
		MainPanel.StartAllModifiers(true, false);
		notificationItem = (parameters[1] as NotificationItem);
		if (notificationItem == null)
		{
			Hide(true);
			yield break;
		}
		// Handlers are added only after every check passes; OnHide removes them whenever
		// guiNotification is set, and removing a handler that was never added has no effect.
		guiNotification.Open = true;
		guiNotification.OpenChange += GuiEvent_OpenChange;
		guiNotification.VisibleChange += GuiEvent_VisibleChange;
		if (this.OnShowEvent != null)
		{
			this.OnShowEvent(this);
		}
	}

	/// <summary>
	/// Releases the shared background and, when an immersive image is set, its texture by name,
	/// before the base unload.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		AgeManager.Instance.ReleaseDynamicTexture("Gui/DynamicBitmaps/Notifications/NotificationBackground");
		if (ImmersiveImage != null && ImmersiveImage.Image != null)
		{
			AgeManager.Instance.ReleaseDynamicTexture(ImmersiveImage.Image.name);
		}
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Fills the title, small icon and immersive image from the GUI element named by
	/// GetGuiElementName, and clears all three when no element is found. The immersive image is
	/// replaced only when the element has a large icon name; otherwise the previous image stays.
	/// </summary>
	protected void SetHeader()
	{
		if (guiNotification == null || guiNotification.RaisedEvent == null)
		{
			return;
		}
		GuiElement guiElement = default(GuiElement);
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotification.GetGuiElementName(), out guiElement))
		{
			Title.Text = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out Texture2D icon))
			{
				Icon.Image = icon;
			}
			if (!string.IsNullOrEmpty(guiElement.Icons[GuiPanel.IconSize.Large]) && ImmersiveImage != null)
			{
				SetImmersiveImage(guiElement);
			}
		}
		else
		{
			Title.Text = string.Empty;
			Icon.Image = null;
			if (ImmersiveImage != null)
			{
				ImmersiveImage.Image = null;
			}
		}
	}

	protected virtual void SetImmersiveImage(GuiElement guiElement)
	{
		if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out Texture2D icon))
		{
			ImmersiveImage.Image = icon;
		}
		else
		{
			ImmersiveImage.Image = null;
		}
	}

	/// <summary>
	/// Swaps four inline color tags in a title for other color values, one to one; tags not listed
	/// are kept.
	/// </summary>
	protected string AdaptColorsToTitleBackground(string title)
	{
		title = title.Replace("#2B6515#", "#123A02#");
		title = title.Replace("#235EA0#", "#013B7C#");
		title = title.Replace("#5E3981#", "#441174#");
		title = title.Replace("#C02C2C#", "#DC3737#");
		return title;
	}

	/// <summary>
	/// Hides the panel when the notification is closed from elsewhere.
	/// </summary>
	private void GuiEvent_OpenChange(object sender, EventArgs e)
	{
		if (!guiNotification.Open)
		{
			Hide(false);
		}
	}

	/// <summary>
	/// Hides the panel when the notification is made invisible from elsewhere.
	/// </summary>
	private void GuiEvent_VisibleChange(object sender, EventArgs e)
	{
		if (!guiNotification.Visible)
		{
			Hide(false);
		}
	}

	private void OnClickBackgroundCB(GameObject obj)
	{
		OnMinimizeCB(obj);
	}

	/// <summary>
	/// Destroys the notification through the service before hiding, whereas minimize and background
	/// clicks only hide the panel.
	/// </summary>
	private void OnDismissCB(GameObject obj)
	{
		guiEventService.DestroyNotification(guiNotification);
		Hide(false);
	}
}
