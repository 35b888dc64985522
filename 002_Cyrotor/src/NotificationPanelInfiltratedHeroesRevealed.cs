/*
 * Shows the result of revealing an empire's infiltrated heroes, with one table row per revealed
 * unit and a title that depends on how many were revealed. OnLoadGame must run first to get the
 * entity and player repositories. RefreshContent uses them to fill the rows through the
 * RefreshRevealedHero callback and to format the title. RefreshContent also resizes the main panel
 * to fit the table and shifts it up by half its height. The revealed empire is kept in a field for
 * the row callback and cleared on hide. On unload the services are released and the rows are
 * destroyed.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;

public class NotificationPanelInfiltratedHeroesRevealed : NotificationPanelBase
{
	public AgeTransform ContentPanel;

	public AgePrimitiveLabel ResultTitle;

	public AgeTransform RevealedHeroesTable;

	public Transform RevealedHeroPrefab;

	private IPlayerControllerRepositoryService playerControllerRepository;

	private IGameEntityRepositoryService gameEntityRepositoryService;

	/// <summary>
	/// Set by RefreshContent before the rows are refreshed, so that RefreshRevealedHero can pass it
	/// to each row.
	/// </summary>
	private Empire revealedEmpire;

	public NotificationPanelInfiltratedHeroesRevealed()
	{
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (this.guiNotification != null && this.notificationItem != null)
		{
			this.SetHeader();
			GuiNotificationInfiltratedHeroesRevealed heroesRevealedNotification = this.guiNotification as GuiNotificationInfiltratedHeroesRevealed;
			if (heroesRevealedNotification != null)
			{
				EventInfiltratedHeroesRevealed heroesRevealedEvent = heroesRevealedNotification.RaisedEvent as EventInfiltratedHeroesRevealed;
				if (heroesRevealedEvent != null)
				{
					this.revealedEmpire = heroesRevealedEvent.RevealedEmpire;
					// Stays 0 when UnitGUIDs is null or empty, which leads to the "none revealed"
					// branch.
					int revealedHeroCount = 0;
					if (heroesRevealedEvent.UnitGUIDs != null && heroesRevealedEvent.UnitGUIDs.Length > 0)
					{
						revealedHeroCount = heroesRevealedEvent.UnitGUIDs.Length;
					}
					GuiEmpire guiEmpire = new GuiEmpire(heroesRevealedEvent.RevealedEmpire);
					// This is the base height without rows: the content panel's top margin, the
					// table's top margin and the content panel's bottom margin.
					this.MainPanel.Height = this.ContentPanel.PixelMarginTop + this.RevealedHeroesTable.PixelMarginTop + this.ContentPanel.PixelMarginBottom;
					if (revealedHeroCount > 0)
					{
						this.RevealedHeroesTable.Visible = true;
						this.RevealedHeroesTable.Height = 0f;
						// Makes sure there are enough rows from the prefab before
						// RefreshChildrenArray calls RefreshRevealedHero once for each GUID.
						this.RevealedHeroesTable.ReserveChildren(heroesRevealedEvent.UnitGUIDs.Length, this.RevealedHeroPrefab, "Item");
						this.RevealedHeroesTable.RefreshChildrenArray<GameEntityGUID>(heroesRevealedEvent.UnitGUIDs, new AgeTransform.RefreshTableItem<GameEntityGUID>(this.RefreshRevealedHero), true, false);
						this.RevealedHeroesTable.ArrangeChildren();
						// A NumberOfSpiesToReveal of -1 selects the full-reveal texts; any other
						// value gives the partial text.
						bool isFullReveal = heroesRevealedEvent.NumberOfSpiesToReveal == -1;
						if (isFullReveal)
						{
							// Only the plural text gets the count as a second format argument; the
							// single-hero text takes just the empire text.
							if (revealedHeroCount > 1)
							{
								this.ResultTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealFullPlural"), guiEmpire.GetColorizedLocalizedNameAndFaction(this.playerControllerRepository.ActivePlayerController.Empire as Empire, false), revealedHeroCount.ToString());
							}
							else
							{
								this.ResultTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealFullSingle"), guiEmpire.GetColorizedLocalizedNameAndFaction(this.playerControllerRepository.ActivePlayerController.Empire as Empire, false));
							}
						}
						else
						{
							this.ResultTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealPartial"), guiEmpire.GetColorizedLocalizedNameAndFaction(this.playerControllerRepository.ActivePlayerController.Empire as Empire, false));
						}
						// Adds the arranged table's height and its bottom margin. For example,
						// margins of 20, 10 and 20 give a base of 50; with a table 120 high and a
						// bottom margin of 10, the height becomes 180.
						this.MainPanel.Height = this.MainPanel.Height + (this.RevealedHeroesTable.Height + this.RevealedHeroesTable.PixelMarginBottom);
					}
					else
					{
						this.RevealedHeroesTable.Visible = false;
						this.ResultTitle.Text = string.Format(AgeLocalizer.Instance.LocalizeString("%NotificationInfiltratedHeroesRevealNone"), guiEmpire.GetColorizedLocalizedNameAndFaction(this.playerControllerRepository.ActivePlayerController.Empire as Empire, false));
					}
					// Shifts the panel up by half its height; with the 180 from the example, the
					// offset is -90.
					this.MainPanel.PixelOffsetTop = -0.5f * this.MainPanel.Height;
				}
			}
		}
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationInfiltratedHeroesRevealed;
	}

	protected override void OnSwitchAutoPopupCB(UnityEngine.GameObject obj)
	{
		this.guiNotificationSettingsService.AutoPopupNotificationInfiltratedHeroesRevealed = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.gameEntityRepositoryService = this.Game.Services.GetService<IGameEntityRepositoryService>();
		this.playerControllerRepository = this.Game.Services.GetService<IPlayerControllerRepositoryService>();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Cleared so that a later refresh cannot pass an empire from an earlier notification to
		// the rows.
		this.revealedEmpire = null;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.gameEntityRepositoryService = null;
		this.playerControllerRepository = null;
		// Destroys the rows reserved in RefreshContent, so the next game starts with an empty
		// table.
		this.RevealedHeroesTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	/// <summary>
	/// Fills one row for a revealed unit GUID. If the GUID is not in the entity repository or the
	/// entity is not a Unit, the row is left as it was.
	/// </summary>
	private void RefreshRevealedHero(AgeTransform tableitem, GameEntityGUID unitGUID, int index)
	{
		RevealedHeroLine revealedHeroLine = tableitem.GetComponent<RevealedHeroLine>();
		IGameEntity gameEntity = null;
		if (this.gameEntityRepositoryService.TryGetValue(unitGUID, out gameEntity))
		{
			Unit spy = gameEntity as Unit;
			if (spy != null)
			{
				revealedHeroLine.RefreshContent(this.playerControllerRepository.ActivePlayerController.Empire as Empire, this.revealedEmpire, spy);
			}
		}
	}
}
