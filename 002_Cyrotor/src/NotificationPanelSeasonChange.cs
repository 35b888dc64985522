/*
 * Notification panel for a season change. It caches the season service and initializes the effect
 * mapper when a game loads, clears the effect descriptions and unloads the mapper's effects on
 * hide, and opens the Altar of Auriga screen from a button. SetupSeasonEffectCandidate is the
 * table-row callback stored in setupSeasonEffectCandidateDelegate at load. It scores every
 * ReadOnlyWinter candidate for PlayerEmpire and fills one candidate row, marking rows that reach
 * the top score and whether that score is tied.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Simulation;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NotificationPanelSeasonChange : NotificationPanelBase
{
	public static readonly string DistrictImprovementAltarOfAurigaTagName = "DistrictImprovementAltarOfAuriga";

	public AgeTransform DescriptionGroup;

	public AgeControlScrollView DescriptionSW;

	public AgeControlScrollView EffectsSW;

	public AgePrimitiveLabel Description;

	public AgeTransform EffectsGroup;

	public GuiEffectMapper SeasonEffectsMapper;

	public AgeTransform AltarOfAurigaButton;

	public AgeTransform AltarOfAurigaButtonContent;

	public Transform SeasonEffectCandidatePrefab;

	public AgeTransform SeasonEffectCandidatesGroup;

	public AgeTransform SeasonEffectCandidatesTable;

	public AgeTransform NoAltarCandidatesLabel;

	public AgePrimitiveLabel EffectsTitle;

	/// <summary>
	/// Assigned once in OnLoad so the same delegate instance can be passed to each table refresh.
	/// </summary>
	private AgeTransform.RefreshTableItem<SeasonEffect> setupSeasonEffectCandidateDelegate;

	private ISeasonService seasonService;

	/// <summary>
	/// Emptied on every hide, together with the effects the mapper has loaded.
	/// </summary>
	private List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	public Empire PlayerEmpire
	{
		get;
		set;
	}

	protected override void DefineAutoPopupStatus()
	{
		base.DefineAutoPopupStatus();
		autoPopupToggle.State = guiNotificationSettingsService.AutoPopupNotificationSeasonChange;
	}

	protected override void OnSwitchAutoPopupCB(GameObject obj)
	{
		guiNotificationSettingsService.AutoPopupNotificationSeasonChange = autoPopupToggle.State;
		base.DefineAutoPopupStatus();
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// Created only after base.OnLoad has finished.
		setupSeasonEffectCandidateDelegate = SetupSeasonEffectCandidate;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGuiService guiService = Services.GetService<IGuiService>();
		Diagnostics.Assert(guiService != null);
		seasonService = base.Game.Services.GetService<ISeasonService>();
		// Needs the GUI service fetched above; the assert only reports when it is missing.
		SeasonEffectsMapper.Initialize(guiService);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		effectDescriptions.Clear();
		SeasonEffectsMapper.UnloadEffects();
		yield return base.OnHide(instant);
	}

	private void OnOpenAurigaAltarCB(GameObject obj)
	{
		GameAltarOfAurigaScreen altarOfAurigaScreen = base.GuiService.GetGuiPanel<GameAltarOfAurigaScreen>();
		altarOfAurigaScreen.Show();
		// Hides this notification once the altar screen has been shown.
		Hide();
	}

	private void SetupSeasonEffectCandidate(AgeTransform tableItem, SeasonEffect seasonEffect, int index)
	{
		GuiSeasonEffectCandidateItem candidateItem = tableItem.GetComponent<GuiSeasonEffectCandidateItem>();
		// Fetched from the game on each call instead of using the cached seasonService; with no
		// service the row is left unchanged.
		ISeasonService service = base.GameService.Game.Services.GetService<ISeasonService>();
		if (service == null)
		{
			return;
		}
		List<int> candidateScores = new List<int>();
		using (List<SeasonEffect>.Enumerator enumerator = service.GetCandidateEffectsForSeasonType(Season.ReadOnlyWinter).GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				SeasonEffect candidateEffect = enumerator.Current;
				// Scores are added in candidate-list order, so candidateScores[index] belongs to
				// the row at that index.
				candidateScores.Add(service.GetSeasonEffectDisplayedScoreForEmpire(PlayerEmpire, candidateEffect));
			}
		}
		bool selected = false;
		// Stays 0 when there are no candidates, so an effect whose score is 0 would still count as
		// selected.
		int topScore = 0;
		int topScoreCount = 0;
		if (candidateScores.Count > 0)
		{
			topScore = candidateScores.Max();
		}
		using (List<int>.Enumerator scoreEnumerator = candidateScores.GetEnumerator())
		{
			while (scoreEnumerator.MoveNext())
			{
				int score = scoreEnumerator.Current;
				// Counts ties for the top score. With scores 4, 7, 7 the top is 7 and
				// topScoreCount is 2, which sets the tie flag on the row.
				if (score == topScore)
				{
					topScoreCount++;
				}
			}
		}
		if (service.GetSeasonEffectDisplayedScoreForEmpire(PlayerEmpire, seasonEffect) == topScore)
		{
			selected = true;
		}
		// Rows past the end of the scored list get a score of 0 and the shorter overload, without
		// the selection or tie flags.
		if (index < candidateScores.Count)
		{
			candidateItem.RefreshContent(base.gameObject, seasonEffect, candidateScores[index], 0f, index, false, false, selected, topScoreCount > 1);
		}
		else
		{
			candidateItem.RefreshContent(base.gameObject, seasonEffect, 0, 0f, index, false, false);
		}
	}
}
