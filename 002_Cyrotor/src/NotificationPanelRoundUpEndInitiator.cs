/*
 * Round-up result panel for the side that started the round-up. It turns the event's heroes and
 * anti-spy outcomes into table rows, or shows a no-spy group when none apply, then resizes and
 * repositions the main panel to fit. The detectedSpies and results lists are created in OnLoadGame
 * and released in OnUnloadGame, so DisplayAntiSpyResult needs a loaded game.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelRoundUpEndInitiator : NotificationPanelRoundUpEndBase
{
	public AgeTransform ContentWindow;

	public AgeTransform RoundUpResultTable;

	public Transform RoundUpResultLinePrefab;

	public AgeTransform NoSpyDetectedGroup;

	public AgeControl ShowLocationButton;

	/// <summary>
	/// Parallel to results: entry n of each describes the same spy, and RefreshRoundUpLine relies
	/// on this through its row index.
	/// </summary>
	private List<Unit> detectedSpies;

	private List<DepartmentOfIntelligence.AntiSpyResult> results;

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		this.autoPopupToggle.State = base.guiNotificationSettingsService.AutoPopupNotificationRoundUpEndInitiator;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		base.guiNotificationSettingsService.AutoPopupNotificationRoundUpEndInitiator = this.autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override void DisplayAntiSpyResult(EventRoundUpEndBase eventRoundUpEndBase)
	{
		EventRoundUpEndInitiator eventRoundUpEndInitiator = eventRoundUpEndBase as EventRoundUpEndInitiator;
		if (eventRoundUpEndInitiator != null)
		{
			this.detectedSpies.Clear();
			this.results.Clear();
			IGameService gameService = Services.GetService<IGameService>();
			IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
			IGameEntity gameEntity = null;
			// HeroesGUIDs and AntiSpyResults are read at the same index; a hero is skipped if its
			// GUID is not found, it is not a Unit, or its result is None.
			for (int i = 0; i < eventRoundUpEndInitiator.HeroesGUIDs.Length; i++)
			{
				if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndInitiator.HeroesGUIDs[i], out gameEntity))
				{
					Unit unit = gameEntity as Unit;
					if (unit != null && eventRoundUpEndInitiator.AntiSpyResults[i] != DepartmentOfIntelligence.AntiSpyResult.None)
					{
						this.detectedSpies.Add(unit);
						DepartmentOfIntelligence.AntiSpyResult antiSpyResult = eventRoundUpEndInitiator.AntiSpyResults[i];
						// A Wounded spy whose current injured value equals its maximum is listed
						// as Injured instead.
						if (antiSpyResult == DepartmentOfIntelligence.AntiSpyResult.Wounded && unit.GetPropertyValue(SimulationProperties.CurrentInjuredValue) == unit.GetPropertyValue(SimulationProperties.MaximumInjuredValue))
						{
							antiSpyResult = DepartmentOfIntelligence.AntiSpyResult.Injured;
						}
						this.results.Add(antiSpyResult);
					}
				}
			}
			// Height starts from the content window's top and bottom margins, then adds the top
			// margin and height of whichever block is shown.
			this.MainPanel.Height = this.ContentWindow.PixelMarginTop + this.ContentWindow.PixelMarginBottom;
			if (this.detectedSpies.Count > 0)
			{
				this.RoundUpResultTable.Visible = true;
				this.RoundUpResultTable.Height = 0f;
				this.RoundUpResultTable.ReserveChildren(this.detectedSpies.Count, this.RoundUpResultLinePrefab, "AntiSpyLine");
				this.RoundUpResultTable.RefreshChildrenIList<Unit>(this.detectedSpies, new AgeTransform.RefreshTableItem<Unit>(this.RefreshRoundUpLine), true, false);
				this.RoundUpResultTable.ArrangeChildren();
				this.NoSpyDetectedGroup.Visible = false;
				this.MainPanel.Height += this.RoundUpResultTable.PixelMarginTop + this.RoundUpResultTable.Height;
			}
			else
			{
				this.RoundUpResultTable.Visible = false;
				this.NoSpyDetectedGroup.Visible = true;
				this.MainPanel.Height += this.NoSpyDetectedGroup.PixelMarginTop + this.NoSpyDetectedGroup.Height;
			}
			// Shifts the panel up by half its height; for example, margins of 20 and 20 plus a
			// table margin of 10 and a table height of 100 give 150 and an offset of -75.
			this.MainPanel.PixelOffsetTop = -0.5f * this.MainPanel.Height;
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.detectedSpies = new List<Unit>();
		this.results = new List<DepartmentOfIntelligence.AntiSpyResult>();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.results.Clear();
		this.results = null;
		this.detectedSpies.Clear();
		this.detectedSpies = null;
		base.OnUnloadGame(game);
	}

	private void RefreshRoundUpLine(AgeTransform tableitem, Unit spy, int index)
	{
		RoundUpResultLine roundUpResultLine = tableitem.GetComponent<RoundUpResultLine>();
		// index is the row's position in detectedSpies, so it selects the matching outcome from
		// results.
		roundUpResultLine.RefreshContent(spy, "%NotificationRoundUpInitiatorAntiSpyFormat", this.results[index], base.GuiService.GuiPanelHelper);
	}

	private void OnShowLocationCB(GameObject obj)
	{
		GuiNotificationRoundUpEndInitiator guiNotificationRoundUpEndInitiator = this.guiNotification as GuiNotificationRoundUpEndInitiator;
		if (guiNotificationRoundUpEndInitiator != null)
		{
			EventRoundUpEndInitiator eventRoundUpEndInitiator = guiNotificationRoundUpEndInitiator.RaisedEvent as EventRoundUpEndInitiator;
			if (eventRoundUpEndInitiator != null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = base.Game.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity = null;
				if (gameEntityRepositoryService.TryGetValue(eventRoundUpEndInitiator.TargetedCity, out gameEntity))
				{
					IViewService viewService = Services.GetService<IViewService>();
					// The view is centered and the panel hidden only if the target still resolves
					// to a City; otherwise the panel stays open.
					if (viewService != null && gameEntity is City)
					{
						viewService.SelectAndCenter(gameEntity as City, true);
						this.Hide(false);
					}
				}
			}
		}
	}
}
