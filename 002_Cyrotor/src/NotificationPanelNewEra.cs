/*
 * Shows the new-era notification. OnShow looks up a GUI element keyed by the event name followed
 * by the era number. It then fills the era title with a Roman numeral, the description, the era's
 * effects text and any extra lines, and sets the large and small icons. OnHide releases the
 * immersive image's dynamic texture by name before the base hide.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NotificationPanelNewEra : NotificationPanelBase
{
	public AgePrimitiveLabel EraTitle;

	public AgePrimitiveLabel EraDescription;

	public AgeModifierAlpha EffectsGroupModifier;

	public AgePrimitiveLabel EraEffects;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationNewEra;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationNewEra = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// A missing notification or item ends the coroutine without hiding the panel, and a
		// missing element leaves every field as it was.
		if (guiNotification == null || notificationItem == null)
		{
			yield break;
		}
		GuiNotificationNewEra guiNotificationNewEra = guiNotification as GuiNotificationNewEra;
		if (guiNotificationNewEra != null && base.GuiService.GuiPanelHelper.TryGetGuiElement((string)guiNotificationNewEra.RaisedEvent.EventName + guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber, out GuiElement element))
		{
			Title.Text = "%NotificationNewEraDescription";
			EraTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationEraNumberFormat"), AgeUtils.ToRoman(guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber));
			EraDescription.Text = element.Description;
			EffectsGroupModifier.StartAnimation();
			EraEffects.Text = AgeLocalizer.Instance.LocalizeString("%NotificationNewEra" + guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber + "Effects");
			// The empire plan level starts at the era number and is one higher for an empire
			// tagged FactionTraitDrakkens8. It is announced only up to level 4: era 3 with the tag
			// gives level 4 and a line, while era 4 with the tag gives level 5 and no line.
			int empirePlanLevel = guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber;
			int empirePlanMaxLevel = 4;
			if (guiNotificationNewEra.PlayerEmpire.SimulationObject.Tags.Contains("FactionTraitDrakkens8"))
			{
				empirePlanLevel++;
			}
			if (empirePlanLevel <= empirePlanMaxLevel)
			{
				EraEffects.Text = EraEffects.Text + "\n \n" + AgeLocalizer.Instance.LocalizeString("%AvailabilityEmpirePlanLevel" + empirePlanLevel);
			}
			IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
			// The medal line is added only when that downloadable content is shared and the era
			// number is below 6.
			if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent9.ReadOnlyName) && guiNotificationNewEra.TechnologyEraDefinition.TechnologyEraNumber < 6)
			{
				EraEffects.Text = EraEffects.Text + "\n \n" + AgeLocalizer.Instance.LocalizeString("%MedalUnlockedByEra");
			}
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Large, out Texture2D texture2D))
			{
				ImmersiveImage.Image = texture2D;
			}
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Small, out texture2D))
			{
				Icon.Image = texture2D;
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (ImmersiveImage.Image != null && !string.IsNullOrEmpty(ImmersiveImage.Image.name))
		{
			AgeManager.Instance.ReleaseDynamicTexture(ImmersiveImage.Image.name);
		}
		yield return base.OnHide(instant);
	}
}
