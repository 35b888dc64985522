using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Popup of the notifications about a hero (available, level up, injured, recovered, unassigned,
/// infiltrated, exfiltrated, captured, released): the hero's card and the notification's
/// description, worded by the notification (its GUI element's description, formatted with the
/// hero). A click on the card inspects the hero.
/// </summary>
public class NotificationPanelHeroUpdate : NotificationPanelBase
{
	public AgePrimitiveLabel Description;

	public HeroCard HeroCard;

	public Unit Hero { get; private set; }

	public string DescriptionText { get; private set; }

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.Hero = null;
		this.DescriptionText = string.Empty;
		GuiNotificationHeroBase notification = this.guiNotification as GuiNotificationHeroBase;
		if (notification == null || this.notificationItem == null)
		{
			yield break;
		}
		base.SetHeader();
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService repository = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IGameEntityRepositoryService>() : null;
		IGameEntity entity;
		if (repository != null && notification.HeroGuid != 0 && repository.TryGetValue(notification.HeroGuid, out entity))
		{
			this.Hero = entity as Unit;
		}
		GuiElement guiElement;
		if (base.GuiService.GuiPanelHelper.TryGetGuiElement(notification.GetGuiElementName(), out guiElement))
		{
			this.DescriptionText = notification.FormatDescription(guiElement.Description, GuiService);
		}
		if (this.Description != null)
		{
			this.Description.Text = this.DescriptionText;
		}
		if (this.HeroCard != null)
		{
			this.HeroCard.Bind((this.Hero != null) ? new GuiHero(this.Hero, null) : null, (this.Hero != null && this.Hero.Garrison != null) ? this.Hero.Garrison.Empire : null, base.gameObject);
			this.HeroCard.RefreshContent(false);
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (this.HeroCard != null)
		{
			this.HeroCard.Unbind();
		}
		this.Hero = null;
		yield return base.OnHide(instant);
	}

	private void OnInspectHeroCB(GameObject obj)
	{
		if (this.Hero != null && base.GuiService != null)
		{
			base.GuiService.Show(typeof(HeroInspectionModalPanel), new object[]
			{
				this.Hero,
				"readonly"
			});
		}
	}
}
