/*
 * End-of-game score screen that works out and shows the outcome for the local player. OnLoad
 * creates the score graphs panel that OnShow, RefreshContent, OnHide and OnUnload all use, so
 * loading must come first. OnShow takes the EmpireInfo array from its first parameter, decides
 * whether the graphs hide unknown empires, then calls RefreshContent and starts the end-game
 * music. RefreshContent finds the winners from their ReadOnlyVictory conditions and matches the
 * local Steam ID against each empire's player list. It then picks a title, sizes the layout and
 * reads the local empire's score from the last turn snapshot. Cancelling posts a change to the
 * out-game runtime state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Style;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class MenuScoreScreen : GuiMenuScreen
{
	public EmpireInfo[] EmpireInfos
	{
		get;
		private set;
	}

	public Snapshot Snapshot
	{
		get;
		private set;
	}

	public GameScoreDefinition CurrentScoreDefinition
	{
		get;
		private set;
	}

	/// <summary>
	/// Returns true whether or not the runtime service is found, so a cancel always counts as
	/// handled; the switch to RuntimeState_OutGame is posted only when the service exists.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		base.SetupDepthDown();
		IRuntimeService service = Services.GetService<IRuntimeService>();
		if (service != null)
		{
			service.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame), new object[0]);
			return true;
		}
		return true;
	}

	/// <summary>
	/// Rebuilds the winner list and every text on each call; EmpireInfos must already be set by
	/// OnShow, and scoreGraphsPanel must exist from OnLoad.
	/// </summary>
	public override void RefreshContent()
	{
		base.RefreshContent();
		// victoryCount counts every ReadOnlyVictory condition across all empires;
		// localVictoryCount counts only those of empires whose player list holds the local Steam
		// ID.
		int victoryCount = 0;
		int localVictoryCount = 0;
		// Index of the local player's empire in EmpireInfos; it stays 0 when no player list
		// matches, and the last matching empire is kept when several match.
		int index = 0;
		SteamID steamID = SteamAPI.SteamUser.SteamID;
		string localSteamId = steamID.ToString();
		this.winners = new List<EmpireInfo>();
		for (int i = 0; i < this.EmpireInfos.Length; i++)
		{
			string[] players = null;
			// Players is a separator-joined list of Steam IDs; a null or empty string leaves
			// players null, so that empire never matches the local player.
			if (!string.IsNullOrEmpty(this.EmpireInfos[i].Players))
			{
				players = this.EmpireInfos[i].Players.Split(Cyrotor.String.Separators);
			}
			if (this.EmpireInfos[i].VictoryConditions != null && this.EmpireInfos[i].VictoryConditions.Length > 0)
			{
				int empireVictoryCount = 0;
				for (int j = 0; j < this.EmpireInfos[i].VictoryConditions.Length; j++)
				{
					VictoryCondition victoryCondition = this.EmpireInfos[i].VictoryConditions[j];
					// An empire with two ReadOnlyVictory conditions adds 2 to the counts but
					// appears only once in winners.
					if (victoryCondition.Category == VictoryCondition.ReadOnlyVictory)
					{
						empireVictoryCount++;
						if (!this.winners.Contains(this.EmpireInfos[i]))
						{
							this.winners.Add(this.EmpireInfos[i]);
						}
					}
				}
				victoryCount += empireVictoryCount;
				if (players != null)
				{
					for (int k = 0; k < players.Length; k++)
					{
						// The break adds the empire's count once, even if the local ID appears
						// twice in its list.
						if (players[k] == localSteamId)
						{
							localVictoryCount += empireVictoryCount;
							break;
						}
					}
				}
			}
			if (players != null)
			{
				for (int l = 0; l < players.Length; l++)
				{
					if (players[l] == localSteamId)
					{
						index = i;
						break;
					}
				}
			}
		}
		if (victoryCount > 0)
		{
			this.WinnerGroup.Visible = true;
			// A local win with a single winner gives the victorious title, and several winners all
			// allied with one another give shared victory. Several winners that are not all allied
			// give a draw, and a local player with no winning empire is defeated.
			if (localVictoryCount > 0)
			{
				if (this.winners.Count > 1)
				{
					// Each winner must list the EmpireIndex of every other winner in
					// AlliedIndexList. With winners A, B and C, A needs at least two allies; if A
					// lists only B, the count check fails at once and the draw title is used.
					bool allAllied = true;
					foreach (EmpireInfo empireInfo in this.winners)
					{
						if (empireInfo.AlliedIndexList.Count < this.winners.Count - 1)
						{
							allAllied = false;
							break;
						}
						foreach (EmpireInfo otherWinner in this.winners)
						{
							if (otherWinner.EmpireIndex != empireInfo.EmpireIndex)
							{
								if (!empireInfo.AlliedIndexList.Contains(otherWinner.EmpireIndex))
								{
									allAllied = false;
									break;
								}
							}
						}
						if (!allAllied)
						{
							break;
						}
					}
					if (allAllied)
					{
						this.MainOutcomeTitle.Text = "%ScoreScreenSharedVictoryTitle";
					}
					else
					{
						this.MainOutcomeTitle.Text = "%ScoreScreenDrawTitle";
					}
				}
				else
				{
					this.MainOutcomeTitle.Text = "%ScoreScreenVictoriousTitle";
				}
			}
			else
			{
				this.MainOutcomeTitle.Text = "%ScoreScreenDefeatedTitle";
			}
			if (this.winners.Count > 1)
			{
				this.WinnerTitle.Text = AgeLocalizer.Instance.LocalizeString("%ScoreScreenWinnerPluralTitle");
			}
			else
			{
				this.WinnerTitle.Text = AgeLocalizer.Instance.LocalizeString("%ScoreScreenWinnerSingleTitle");
			}
			// The table height is zeroed, rows are reserved and filled through RefreshWinnerLine,
			// then arranged; the resulting table height sizes WinnerGroup and, with the score
			// group, MainPanel.
			this.WinnerTable.Height = 0f;
			this.WinnerTable.ReserveChildren(this.winners.Count, this.WinnerLinePrefab, "Winner");
			this.WinnerTable.RefreshChildrenIList(this.winners, new AgeTransform.RefreshTableItem<EmpireInfo>(this.RefreshWinnerLine), true, false);
			this.WinnerTable.ArrangeChildren();
			this.WinnerGroup.Height = this.WinnerTable.Height;
			this.MainPanel.Height = this.WinnerGroup.PixelMarginTop + this.WinnerGroup.Height + this.ScoreGroup.PixelMarginBottom + this.ScoreGroup.Height + this.ScoreGroup.PixelMarginBottom;
			string factionName = string.Empty;
			// The mood image comes from the first winner only: its affinity mapping name with
			// "AffinityMapping" removed, followed by the name of its first victory condition,
			// forms the dynamic texture path.
			factionName = (string)this.winners[0].Faction.AffinityMapping.Name;
			factionName = factionName.Replace("AffinityMapping", string.Empty);
			string name = "Gui/DynamicBitmaps/Factions/majorFaction" + factionName + "MoodVictory" + (string)this.winners[0].VictoryConditions[0].Name;
			this.MoodBackground.Image = AgeManager.Instance.FindDynamicTexture(name, false);
		}
		else
		{
			// With no ReadOnlyVictory anywhere, the mood image is the local empire's faction icon
			// at MoodScore size; it is left unchanged if either lookup fails.
			this.WinnerGroup.Visible = false;
			this.MainOutcomeTitle.Text = "%ScoreScreenLeftGameTitle";
			this.MainPanel.Height = this.MainOutcomeGroup.PixelMarginTop + this.MainOutcomeGroup.Height + this.ScoreGroup.PixelMarginBottom + this.ScoreGroup.Height + this.ScoreGroup.PixelMarginBottom;
			GuiElement element;
			Texture2D image;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement((StaticString)this.EmpireInfos[index].Faction.AffinityMapping, out element) && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.MoodScore, out image))
			{
				this.MoodBackground.Image = image;
			}
		}
		// MainPanel is shifted up by half its height; for example, a 400 pixel panel gets an
		// offset of -200.
		this.MainPanel.PixelOffsetTop = -0.5f * this.MainPanel.Height;
		// The title is made 30% wider than its text and shifted left by half that width: a 200
		// pixel text gives width 260 and offset -130. The left adornment then ends 10 pixels
		// before that edge, and the right one starts at 140.
		this.MainOutcomeTitle.AgeTransform.Width = this.MainOutcomeTitle.Font.ComputeTextWidth(this.MainOutcomeTitle.Text, false, false) * 1.3f;
		this.MainOutcomeTitle.AgeTransform.PixelOffsetLeft = -0.5f * this.MainOutcomeTitle.AgeTransform.Width;
		this.LeftAdornment.PixelOffsetLeft = this.MainOutcomeTitle.AgeTransform.PixelOffsetLeft - 10f - this.LeftAdornment.Width;
		this.RightAdornment.PixelOffsetLeft = -this.MainOutcomeTitle.AgeTransform.PixelOffsetLeft + 10f;
		IGameStatisticsManagementService service = Services.GetService<IGameStatisticsManagementService>();
		this.Snapshot = service.Snapshot;
		Snapshot[] turnSnapshots = this.Snapshot.Snapshots;
		// Only the first GameScoreDefinition in the database is used; the assert requires at least
		// one.
		IDatabase<GameScoreDefinition> database = Databases.GetDatabase<GameScoreDefinition>(false);
		GameScoreDefinition[] values = database.GetValues();
		global::Cyrotor.Diagnostics.Assert(values != null && values.Length > 0);
		this.CurrentScoreDefinition = values[0];
		// Snapshots holds one entry per turn, so this key names the last one: 12 turn snapshots
		// give "Turn #11". If the turn or the local empire's snapshot is missing, ScoreLabel keeps
		// its previous text.
		string turnKey = string.Format("Turn #{0}", turnSnapshots.Length - 1);
		Snapshot turnSnapshot;
		if (this.Snapshot.TryGetSnapshot(turnKey, out turnSnapshot))
		{
			Snapshot empireSnapshot;
			if (turnSnapshot.TryGetSnapshot(this.EmpireInfos[index].EmpireName, out empireSnapshot))
			{
				float score;
				empireSnapshot.TryRead((string)this.CurrentScoreDefinition.Name, out score);
				this.ScoreLabel.Text = AgeLocalizer.Instance.LocalizeString("%GameOverallScoreFormat").Replace("$Score", GuiFormater.FormatGui(score, false, true, false, 1));
			}
		}
		this.scoreGraphsPanel.RefreshContent();
	}

	/// <summary>
	/// After the base hide, this hides the graphs panel and stops the end-game music started in
	/// OnShow, if the music service exists.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.scoreGraphsPanel.Hide(false);
		IAudioLayeredMusicService musicService = Services.GetService<IAudioLayeredMusicService>();
		if (musicService != null)
		{
			musicService.StopMusic(MenuScoreScreen.EndGameMusicName);
		}
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.scoreGraphsPanel = GuiPanel.Instanciate<ScoreGraphsPanel>(this.ScoreGroup, this.ScoreGraphsPanelPrefab, "ScoreGraphsPanel");
		this.scoreGraphsPanel.Load();
		this.DlcAdPanel.Load();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		global::Cyrotor.Diagnostics.Assert(parameters != null && parameters.Length > 0);
		this.EmpireInfos = (parameters[0] as EmpireInfo[]);
		this.scoreGraphsPanel.HideUnknownEmpires = true;
		// Unknown empires stay hidden on the graphs only when no empire has a ReadOnlyVictory
		// condition and no active or local player empire is eliminated. Either case sets the flag
		// to false, and the second one also ends the scan.
		for (int i = 0; i < this.EmpireInfos.Length; i++)
		{
			if (this.EmpireInfos[i].VictoryConditions != null && this.EmpireInfos[i].VictoryConditions.Length > 0)
			{
				for (int j = 0; j < this.EmpireInfos[i].VictoryConditions.Length; j++)
				{
					VictoryCondition victoryCondition = this.EmpireInfos[i].VictoryConditions[j];
					if (victoryCondition.Category == VictoryCondition.ReadOnlyVictory)
					{
						this.scoreGraphsPanel.HideUnknownEmpires = false;
						break;
					}
				}
			}
			if (this.EmpireInfos[i].IsActiveOrLocalPlayer && this.EmpireInfos[i].EmpireEliminated)
			{
				this.scoreGraphsPanel.HideUnknownEmpires = false;
				break;
			}
		}
		// The flag is set before the graphs panel is shown, and RefreshContent runs only after
		// EmpireInfos has been assigned, since it reads it.
		this.scoreGraphsPanel.Show(parameters);
		this.RefreshContent();
		IAudioLayeredMusicService service = Services.GetService<IAudioLayeredMusicService>();
		if (service != null)
		{
			service.PlayLayeredMusic(MenuScoreScreen.EndGameMusicName, MenuScoreScreen.EndGameMusicName, 0);
		}
		this.DlcAdPanel.Bind(false);
		yield break;
	}

	/// <summary>
	/// Unloads the graphs panel before destroying its object.
	/// </summary>
	protected override void OnUnload()
	{
		base.OnUnload();
		this.scoreGraphsPanel.Unload();
		this.DlcAdPanel.Unload();
		UnityEngine.Object.Destroy(this.scoreGraphsPanel);
	}

	/// <summary>
	/// Forwards a cancel from the UI to HandleCancelRequest, ignoring both the sender object and
	/// the result.
	/// </summary>
	private void OnCancelCB(GameObject gameObject)
	{
		this.HandleCancelRequest();
	}

	/// <summary>
	/// Fills one winner row with the localized victory condition titles joined by ", " (two found
	/// titles give "A, B"), the faction logo and leader portrait, the faction color behind the
	/// logo, and the empire and faction names.
	/// </summary>
	private void RefreshWinnerLine(AgeTransform tableitem, EmpireInfo winnerInfo, int index)
	{
		WinnerLine winnerLine = tableitem.GetComponent<WinnerLine>();
		GuiElement element;
		string conditions = string.Empty;
		for (int i = 0; i < winnerInfo.VictoryConditions.Length; i++)
		{
			if (!string.IsNullOrEmpty(conditions))
			{
				conditions += ", ";
			}
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement("VictoryCondition" + (string)winnerInfo.VictoryConditions[i].Name, out element))
			{
				conditions += AgeLocalizer.Instance.LocalizeString(element.Title);
			}
		}
		GuiFaction guiFaction = new GuiFaction(winnerInfo.Faction);
		winnerLine.WinnerLogo.Image = guiFaction.GetImageTexture(GuiPanel.IconSize.LogoLarge, true);
		winnerLine.WinnerLogoNackground.TintColor = winnerInfo.FactionColor;
		winnerLine.WinnerPortrait.Image = guiFaction.GetImageTexture(GuiPanel.IconSize.Leader, true);
		winnerLine.WinnerName.Text = winnerInfo.LocalizedName;
		winnerLine.WinnerFaction.Text = winnerInfo.Faction.LocalizedName;
		winnerLine.WinnerCondition.Text = conditions;
	}

	/// <summary>
	/// Used both to start the end-game music in OnShow and to stop it in OnHide.
	/// </summary>
	public static readonly StaticString EndGameMusicName = "EndGameMusic";

	public AgePrimitiveImage MoodBackground;

	public AgeTransform MainPanel;

	public AgeTransform MainOutcomeGroup;

	public AgeTransform LeftAdornment;

	public AgeTransform RightAdornment;

	public AgePrimitiveLabel MainOutcomeTitle;

	public AgePrimitiveLabel ScoreLabel;

	public AgeTransform WinnerGroup;

	public AgePrimitiveLabel WinnerTitle;

	public AgeTransform WinnerTable;

	public Transform WinnerLinePrefab;

	public AgeTransform ScoreGroup;

	public Transform ScoreGraphsPanelPrefab;

	public DlcAdPanel DlcAdPanel;

	/// <summary>
	/// Empires with at least one ReadOnlyVictory condition, without duplicates and in EmpireInfos
	/// order; rebuilt by each RefreshContent.
	/// </summary>
	private List<EmpireInfo> winners;

	/// <summary>
	/// Created in OnLoad under ScoreGroup and destroyed in OnUnload.
	/// </summary>
	private ScoreGraphsPanel scoreGraphsPanel;
}
