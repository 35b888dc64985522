/*
 * Shows a world event that adds or removes a global effect, along with that effect's texts, icons
 * and effect list. OnLoadGame must run first, because it gets the GUI service and initializes the
 * effect mapper that OnShow relies on. OnShow acts only on quest world event notifications: it
 * picks the added or removed variant of each text and icon, finds the empire's simulation object
 * carrying the effect, has the parser fill the shared description list, and loads that list into
 * the mapper. OnHide empties the list and unloads the mapper's effects. Its auto-popup toggle is
 * tied to the season-change setting.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;

public class NotificationPanelGlobalEvent : NotificationPanelBase
{
	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgeControlScrollView EffectsSW;

	public AgePrimitiveLabel Description;

	public AgeTransform EffectsGroup;

	public GuiEffectMapper GlobalEffectsMapper;

	public AgePrimitiveLabel EffectsTitle;

	private IGuiService guiService;

	/// <summary>
	/// Cached between shows and reused while its tags still contain the current effect's name.
	/// </summary>
	private SimulationObject effectSimulationObject;

	/// <summary>
	/// Filled by the simulation parser in OnShow and emptied in OnHide.
	/// </summary>
	private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();

	public NotificationPanelGlobalEvent()
	{
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationSeasonChange;
	}

	protected override void OnSwitchAutoPopupCB(UnityEngine.GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationSeasonChange = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.guiService = Services.GetService<IGuiService>();
		Diagnostics.Assert(this.guiService != null);
		this.GlobalEffectsMapper.Initialize(this.guiService, true);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (this.guiNotification != null && this.notificationItem != null)
		{
			GuiNotificationQuestWorldEvent guiNotificationQuestWorldEvent = this.guiNotification as GuiNotificationQuestWorldEvent;
			if (guiNotificationQuestWorldEvent != null)
			{
				GuiElement guiElementVanilla;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiNotificationQuestWorldEvent.GlobalEffectName, out guiElementVanilla))
				{
					QuestWorldEffectGuiElement questWorldEffectGuiElement = guiElementVanilla as QuestWorldEffectGuiElement;
					// When AddEffect is false, each field below takes its Removed variant;
					// otherwise it takes the normal or Added one.
					this.Description.Text = (!guiNotificationQuestWorldEvent.AddEffect ? questWorldEffectGuiElement.RemovedDescription : questWorldEffectGuiElement.Description);
					this.Title.Text = (!guiNotificationQuestWorldEvent.AddEffect ? questWorldEffectGuiElement.RemovedTitle : questWorldEffectGuiElement.Title);
					this.Icon.Image = AgeManager.Instance.FindDynamicTexture((!guiNotificationQuestWorldEvent.AddEffect ? questWorldEffectGuiElement.RemovedIcons[GuiPanel.IconSize.Small] : questWorldEffectGuiElement.Icons[GuiPanel.IconSize.Small]), false);
					this.ImmersiveImage.Image = AgeManager.Instance.FindDynamicTexture((!guiNotificationQuestWorldEvent.AddEffect ? questWorldEffectGuiElement.RemovedIcons[GuiPanel.IconSize.Large] : questWorldEffectGuiElement.Icons[GuiPanel.IconSize.Large]), false);
					this.EffectsTitle.Text = (!guiNotificationQuestWorldEvent.AddEffect ? questWorldEffectGuiElement.RemovedEffectsTitle : questWorldEffectGuiElement.AddedEffectsTitle);
				}
				if (guiNotificationQuestWorldEvent.Empire != null && guiNotificationQuestWorldEvent.Empire.SimulationObject != null)
				{
					// Searches again only when nothing is cached or the cached object lacks the
					// effect's tag. The search takes the first child of the empire's simulation
					// object tagged with the effect name, or null if there is none.
					if (this.effectSimulationObject == null || !this.effectSimulationObject.Tags.Contains(guiNotificationQuestWorldEvent.GlobalEffectName))
					{
						this.effectSimulationObject = (from child in guiNotificationQuestWorldEvent.Empire.SimulationObject.Children
						where child.Tags.Contains(guiNotificationQuestWorldEvent.GlobalEffectName)
						select child).FirstOrDefault<SimulationObject>();
					}
				}
				// The simulation object is passed only when the effect is being added; for a
				// removal the parser gets null.
				this.guiService.GuiSimulationParser.ParseSimulationDescriptor(guiNotificationQuestWorldEvent.GlobalEffectName, this.effectDescriptions, (StaticString)"ClassEmpire", (!guiNotificationQuestWorldEvent.AddEffect) ? null : this.effectSimulationObject, false, true, false);
				this.GlobalEffectsMapper.LoadEffects(this.effectDescriptions, true);
			}
		}
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Both steps run before the base hide, so no descriptions from this event stay in the list
		// or the mapper.
		this.effectDescriptions.Clear();
		this.GlobalEffectsMapper.UnloadEffects();
		yield return base.OnHide(instant);
		yield break;
	}
}
