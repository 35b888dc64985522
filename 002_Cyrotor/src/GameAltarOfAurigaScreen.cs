/*
 * Shows a screen where the bound empire can vote with orbs for a winter season effect, bid orbs
 * for winter immunity and buy out the head of its orb unlock queue, alongside the winter effects
 * already in force. OnLoadGame fetches the season and end-turn services and Bind fetches the
 * empire's agencies; each property setter subscribes this screen to that source's change events.
 * Those handlers mostly just set NeedRefresh while the screen is visible. The refresh loop then
 * calls RefreshContent, which recomputes the prayer cost and rebuilds the candidates, applied
 * effects, immunity and orb unlock sections. Button callbacks post orders through the
 * PlayerController, and Unbind and OnUnloadGame assign null to the same properties so every
 * handler is detached again.
 */
using Cyrotor;
using Cyrotor.Graphics;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
public class GameAltarOfAurigaScreen : GuiPlayerControllerScreen
{
	public GameAltarOfAurigaScreen()
	{
		// Turns on background capture, the menu audio layer and navigation for this screen.
		this.EnableCaptureBackgroundOnShow = true;
		base.EnableMenuAudioLayer = true;
		base.EnableNavigation = true;
	}
	/// <summary>
	/// The setter detaches the handler from the previous service before attaching it to the new
	/// one, so replacing the service never leaves a double subscription. Assigning null only
	/// detaches.
	/// </summary>
	private IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}
		set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}
	/// <summary>
	/// Same detach-then-attach setter as EndTurnService. A season change marks the candidate rows
	/// for rebuilding.
	/// </summary>
	private ISeasonService SeasonService
	{
		get
		{
			return this.seasonService;
		}
		set
		{
			if (this.seasonService != null)
			{
				this.seasonService.SeasonChange -= this.SeasonService_SeasonChange;
			}
			this.seasonService = value;
			if (this.seasonService != null)
			{
				this.seasonService.SeasonChange += this.SeasonService_SeasonChange;
			}
		}
	}
	/// <summary>
	/// Resource changes trigger a refresh, but only for changes on this empire's own simulation
	/// object (see the handler).
	/// </summary>
	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return this.departmentOfTheTreasury;
		}
		set
		{
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
			this.departmentOfTheTreasury = value;
			if (this.departmentOfTheTreasury != null)
			{
				this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
			}
		}
	}
	/// <summary>
	/// Unlike the other department properties, this one subscribes to nothing. It is read for the
	/// local immunity leader index and bid.
	/// </summary>
	private DepartmentOfPlanificationAndDevelopment DepartmentOfPlanificationAndDevelopment
	{
		get
		{
			return this.departmentOfPlanificationAndDevelopment;
		}
		set
		{
			this.departmentOfPlanificationAndDevelopment = value;
		}
	}
	/// <summary>
	/// Listens to both research queue changes and technology unlocks, because either can change
	/// what sits at the head of the orb unlock queue.
	/// </summary>
	private DepartmentOfScience DepartmentOfScience
	{
		get
		{
			return this.departmentOfScience;
		}
		set
		{
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.ResearchQueueChanged -= this.DepartmentOfScience_ResearchQueueChanged;
				this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			}
			this.departmentOfScience = value;
			if (this.departmentOfScience != null)
			{
				this.departmentOfScience.ResearchQueueChanged += this.DepartmentOfScience_ResearchQueueChanged;
				this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
			}
		}
	}
	/// <summary>
	/// City collection changes can add or remove the altar district, which gates most sections
	/// through AltarIsBuilt.
	/// </summary>
	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return this.departmentOfTheInterior;
		}
		set
		{
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged -= this.DepartmentOfTheInterior_CitiesCollectionChanged;
			}
			this.departmentOfTheInterior = value;
			if (this.departmentOfTheInterior != null)
			{
				this.departmentOfTheInterior.CitiesCollectionChanged += this.DepartmentOfTheInterior_CitiesCollectionChanged;
			}
		}
	}
	/// <summary>
	/// Returns 0 when no empire is bound. If the treasury lookup fails, it logs an error and
	/// returns whatever the lookup wrote into result.
	/// </summary>
	private float OrbAccount
	{
		get
		{
			float result = 0f;
			if (this.Empire != null && !this.DepartmentOfTheTreasury.TryGetResourceStockValue(this.Empire.SimulationObject, DepartmentOfTheTreasury.Resources.Orb, out result, false))
			{
				Diagnostics.LogError("Can't get resource stock value {0} on simulation object {1}.", new object[]
				{
					DepartmentOfTheTreasury.Resources.Orb,
					this.Empire.SimulationObject.Name
				});
			}
			return result;
		}
	}
	/// <summary>
	/// Holds the value cached by RefreshContent or OnLoadGame, rounded up to a whole number of
	/// orbs. Bid math divides and multiplies by it.
	/// </summary>
	private int PrayerCost
	{
		get
		{
			return this.prayerCost;
		}
	}
	/// <summary>
	/// Scans every district of every city for the altar tag and stops at the first match. It is
	/// false when no interior department is bound or no district carries the tag.
	/// </summary>
	private bool AltarIsBuilt
	{
		get
		{
			if (this.DepartmentOfTheInterior == null)
			{
				return false;
			}
			foreach (City city in this.DepartmentOfTheInterior.Cities)
			{
				int i = 0;
				int count = city.Districts.Count;
				while (i < count)
				{
					if (city.Districts[i].SimulationObject.Tags.Contains(GameAltarOfAurigaScreen.DistrictImprovementAltarOfAurigaTagName))
					{
						return true;
					}
					i++;
				}
			}
			return false;
		}
	}
	/// <summary>
	/// The candidate chosen in the table. It is cleared during winter, when the table is unchecked,
	/// and the vote button stays disabled while it is null.
	/// </summary>
	private SeasonEffect SelectedSeasonEffectCandidate { get; set; }
	/// <summary>
	/// A right click first goes to the notification list. If that does not consume it, or the
	/// cancel came from elsewhere, the world screen is shown instead, so this method always ends up
	/// returning true.
	/// </summary>
	public override bool HandleCancelRequest()
	{
		bool result = false;
		if (Input.GetMouseButtonDown(1))
		{
			result = base.GuiService.GetGuiPanel<NotificationListPanel>().HandleRightClick();
		}
		if (!result)
		{
			base.GuiService.GetGuiPanel<GameWorldScreen>().Show(new object[0]);
			result = true;
		}
		return result;
	}
	/// <summary>
	/// Throws on a null empire. Assigning the agencies through their properties subscribes the
	/// event handlers. Setting newCandidates forces the candidate table to be rebuilt rather than
	/// reused.
	/// </summary>
	public override void Bind(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		base.Bind(empire);
		if (this.Empire != null)
		{
			this.DepartmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
			this.DepartmentOfPlanificationAndDevelopment = this.Empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
			this.DepartmentOfScience = this.Empire.GetAgency<DepartmentOfScience>();
			this.DepartmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
			this.OrbUnlocksFrame.SetupFrame(this.Empire, base.gameObject);
		}
		this.newCandidates = true;
		this.NeedRefresh = true;
	}
	/// <summary>
	/// Nulling each department property detaches its event handlers before the base class unbinds
	/// the empire.
	/// </summary>
	public override void Unbind()
	{
		this.DepartmentOfTheTreasury = null;
		this.DepartmentOfPlanificationAndDevelopment = null;
		this.DepartmentOfScience = null;
		this.DepartmentOfTheInterior = null;
		base.Unbind();
	}
	/// <summary>
	/// interactionsAllowed is refreshed even while hidden, so a later show starts with the right
	/// state. The sections are rebuilt only when visible. They run with the computed prayer cost,
	/// and in winter only the cost label then shows 1.
	/// </summary>
	public override void RefreshContent()
	{
		if (this.Empire == null)
		{
			return;
		}
		Season currentSeason = this.SeasonService.GetCurrentSeason();
		this.interactionsAllowed = this.PlayerController.CanSendOrders();
		if (base.IsVisible)
		{
			this.prayerCost = Mathf.CeilToInt(this.seasonService.ComputePrayerOrbCost(this.Empire));
			this.RefreshCandidatesSection(currentSeason);
			this.RefreshAppliedEffectsSection(currentSeason);
			this.RefreshImmunitySection(currentSeason);
			this.RefreshOrbUnlocksSection();
			if (currentSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
			{
				this.prayerCost = 1;
			}
			this.PrayerCostLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaPrayerCostFormat").Replace("$Value", this.PrayerCost.ToString());
		}
	}
	/// <summary>
	/// The row-setup delegates are created once here so every table refresh reuses the same
	/// instances. The effect mapper must be initialized before RefreshAppliedEffectsSection loads
	/// effects into it.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		this.setupSeasonEffectCandidateDelegate = new AgeTransform.RefreshTableItem<SeasonEffect>(this.SetupSeasonEffectCandidate);
		this.setupSeasonEffectCandidateWinterDelegate = new AgeTransform.RefreshTableItem<SeasonEffect>(this.SetupSeasonEffectCandidateWinter);
		this.AppliedEffectsMapper.Initialize(base.GuiService, true);
		yield break;
	}
	protected override void OnUnload()
	{
		this.setupSeasonEffectCandidateDelegate = null;
		this.setupSeasonEffectCandidateWinterDelegate = null;
		base.OnUnload();
	}
	/// <summary>
	/// Services are acquired here rather than in Bind; their setters subscribe the season-change
	/// and client-state handlers. The prayer cost is precomputed so it has a value before the first
	/// visible refresh.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.SeasonService = base.Game.Services.GetService<ISeasonService>();
		this.EndTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		this.SaveLayoutButton.AgeTransform.Visible = false;
		this.newCandidates = true;
		this.prayerCost = Mathf.CeilToInt(this.seasonService.ComputePrayerOrbCost(this.Empire));
		yield break;
	}
	/// <summary>
	/// The progression background texture is released by name before its image reference is
	/// cleared. The tier foregrounds are hidden and the candidate rows destroyed so that a later
	/// game starts from an empty frame.
	/// </summary>
	protected override void OnUnloadGame(IGame game)
	{
		this.EndTurnService = null;
		this.SeasonService = null;
		if (this.OrbUnlocksFrame.ProgressionBackground != null && this.OrbUnlocksFrame.ProgressionBackground.Image != null && !string.IsNullOrEmpty(this.OrbUnlocksFrame.ProgressionBackground.Image.name))
		{
			AgeManager.Instance.ReleaseDynamicTexture(this.OrbUnlocksFrame.ProgressionBackground.Image.name);
			this.OrbUnlocksFrame.ProgressionBackground.Image = null;
		}
		this.OrbUnlocksFrame.ForegroundTier0.Visible = false;
		this.OrbUnlocksFrame.ForegroundTier1.Visible = false;
		this.OrbUnlocksFrame.ForegroundTier2.Visible = false;
		this.SeasonEffectCandidatesTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}
	/// <summary>
	/// Rechecks whether orders can be sent, tells the end-turn panel the screen opened, hides the
	/// layout editing group and requests a refresh.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.interactionsAllowed = this.PlayerController.CanSendOrders();
		base.GuiService.GetGuiPanel<EndTurnPanel>().OnShowAltarOfAurigaScreen();
		this.OrbUnlocksFrame.SetSimpleMode(false);
		this.LayoutGroup.Visible = false;
		this.NeedRefresh = true;
		yield break;
	}
	/// <summary>
	/// Stops pending refreshes and resets the buyout background tilt to 0 so the next rotation
	/// starts from the beginning.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		this.NeedRefresh = false;
		this.BuyoutBackgroundRotation.AgeTransform.TiltAngle = 0f;
		base.GuiService.GetGuiPanel<EndTurnPanel>().OnHideAltarOfAurigaScreen();
		return base.OnHide(instant);
	}
	/// <summary>
	/// Runs only on a Yes answer. The quantity is counted in prayers and the posted order in orbs.
	/// With PrayerCost 5 and a leader bid of 23 orbs: 23 / 5 = 4, plus 1 gives 5 prayers and an
	/// order of 25 orbs. With no leader, the minimum of 1 prayer (5 orbs) is used.
	/// </summary>
	private void ApplyPrayImmunity(object sender, MessagePanelResultEventArgs e)
	{
		if (e.Result == MessagePanelResult.Yes && this.PlayerController != null)
		{
			int bidQuantity = GameAltarOfAurigaScreen.MinimumImmunityPrayerQuantity;
			if (this.Empire.Index == this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex)
			{
				bidQuantity = this.SeasonService.GetImmunityBid(this.Empire.Index) / this.PrayerCost + 1;
			}
			else if (this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex >= 0)
			{
				bidQuantity = this.SeasonService.GetImmunityBid(this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex) / this.PrayerCost + 1;
			}
			// The local leader index and bid are updated before the order is posted, so the next
			// refresh already shows this empire as leader.
			this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex = this.Empire.Index;
			this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerBid = bidQuantity;
			OrderWinterImmunityBid order = new OrderWinterImmunityBid(this.Empire.Index, bidQuantity * this.PrayerCost);
			this.PlayerController.PostOrder(order);
			this.NeedRefresh = true;
		}
	}
	/// <summary>
	/// When the permission to send orders changes and orders are no longer allowed, any open
	/// message panel is hidden. This includes the outbid confirmation, so it cannot be answered
	/// afterwards.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (this.PlayerController != null)
		{
			bool canSendOrders = this.PlayerController.CanSendOrders();
			if (this.interactionsAllowed != canSendOrders)
			{
				this.interactionsAllowed = canSendOrders;
				if (!canSendOrders && MessagePanel.Instance.IsVisible)
				{
					MessagePanel.Instance.Hide(false);
				}
			}
		}
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
	/// <summary>
	/// Sets each row's toggle on only when its effect equals the selected candidate (compared with
	/// ==). This keeps at most one row checked, and none when the selection is null.
	/// </summary>
	private void EnforceRadio()
	{
		for (int i = 0; i < this.SeasonEffectCandidatesTable.GetChildren().Count; i++)
		{
			GuiSeasonEffectCandidateItem candidateItem = this.SeasonEffectCandidatesTable.GetChildren()[i].GetComponent<GuiSeasonEffectCandidateItem>();
			candidateItem.SelectionToggle.State = (candidateItem.SeasonEffect == this.SelectedSeasonEffectCandidate);
		}
	}
	private void DepartmentOfScience_ResearchQueueChanged(object sender, ConstructionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElementEventArgs e)
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
	private void DepartmentOfTheInterior_CitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
	/// <summary>
	/// Ignores resource changes that happen on simulation objects other than this empire's.
	/// </summary>
	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (e.Location != this.Empire.SimulationObject)
		{
			return;
		}
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
	}
	/// <summary>
	/// Only a Processed response re-enables interactions. Otherwise they stay off until
	/// RefreshContent rereads CanSendOrders.
	/// </summary>
	private void OnApplyOrderResponseVoteSeasonEffect(object sender, TicketRaisedEventArgs args)
	{
		if (args.Result == PostOrderResponse.Processed && this.SeasonService != null && this.SelectedSeasonEffectCandidate != null)
		{
			this.interactionsAllowed = true;
			this.NeedRefresh = true;
		}
	}
	private void OnCloseCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}
	/// <summary>
	/// The save button and the markup on every child TechnologyFrame follow the layout toggle's
	/// state.
	/// </summary>
	private void OnEditLayoutCB(GameObject obj)
	{
		this.SaveLayoutButton.AgeTransform.Visible = this.LayoutToggle.State;
		TechnologyFrame[] componentsInChildren = base.GetComponentsInChildren<TechnologyFrame>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ActivateMarkup(this.LayoutToggle.State);
		}
	}
	/// <summary>
	/// When another empire leads, the outbid cost is shown for confirmation first. With PrayerCost
	/// 5 and a leader bid of 23 orbs: 23 / 5 = 4 and (4 + 1) * 5 = 25. With no leader, or when this
	/// empire already leads, the bid is applied directly with a synthetic Yes.
	/// </summary>
	private void OnPrayImmunityCB(GameObject obj)
	{
		if (this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex >= 0 && this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex != this.Empire.Index)
		{
			int leaderBidQuantity = this.SeasonService.GetImmunityBid(this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex) / this.PrayerCost;
			int outbidCost = (leaderBidQuantity + 1) * this.PrayerCost;
			MessagePanel.Instance.Show(AgeLocalizer.Instance.LocalizeString("%ConfirmOutbidWinterImmunity").Replace("$Cost", outbidCost.ToString()), string.Empty, MessagePanelButtons.YesNo, new MessagePanel.EventHandler(this.ApplyPrayImmunity), MessagePanelType.IMPORTANT, new MessagePanelButton[0]);
			return;
		}
		this.ApplyPrayImmunity(this, new MessagePanelResultEventArgs(MessagePanelResult.Yes));
	}
	private void OnSaveLayoutCB(GameObject obj)
	{
	}
	/// <summary>
	/// The toggle carries its row item as data. Unchecking clears the selection, and the refresh
	/// that follows lets EnforceRadio sync every row.
	/// </summary>
	private void OnSelectCandidateCB(GameObject obj)
	{
		AgeControlToggle toggle = obj.GetComponent<AgeControlToggle>();
		GuiSeasonEffectCandidateItem guiSeasonEffectCandidateItem = toggle.OnSwitchDataObject as GuiSeasonEffectCandidateItem;
		if (toggle.State)
		{
			this.SelectedSeasonEffectCandidate = guiSeasonEffectCandidateItem.SeasonEffect;
		}
		else
		{
			this.SelectedSeasonEffectCandidate = null;
		}
		this.NeedRefresh = true;
	}
	private void OnSelectTechnology(AgeTransform technology)
	{
	}
	/// <summary>
	/// Buys out only the head of the orb unlock queue, and posts nothing when the queue is empty.
	/// </summary>
	private void OnTechnologyBuyoutCB(GameObject obj)
	{
		Construction construction = this.DepartmentOfScience.OrbUnlockQueue.Peek();
		if (construction == null)
		{
			return;
		}
		OrderBuyOutTechnology order = new OrderBuyOutTechnology(this.Empire.Index, construction.ConstructibleElement.Name);
		this.PlayerController.PostOrder(order);
	}
	/// <summary>
	/// Interactions are disabled until the order's response arrives. The vote is posted with the
	/// literal quantity 1, and an event reporting the vote with the current prayer cost is sent to
	/// the event service if one exists.
	/// </summary>
	private void OnVoteSeasonEffectCB(GameObject obj)
	{
		if (this.PlayerController != null)
		{
			this.interactionsAllowed = false;
			OrderVoteForSeasonEffect order = new OrderVoteForSeasonEffect(this.Empire.Index, this.SelectedSeasonEffectCandidate.SeasonEffectDefinition.Name, 1);
			Ticket ticket;
			this.PlayerController.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnApplyOrderResponseVoteSeasonEffect));
			EventCastSeasonVote eventCastSeasonVote = new EventCastSeasonVote(this.Empire, this.SelectedSeasonEffectCandidate, this.PrayerCost, true);
			IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
			if (service != null)
			{
				service.Notify(eventCastSeasonVote);
			}
		}
	}
	/// <summary>
	/// In winter, the current season's effects are listed. Outside winter, the winter season's
	/// effects are listed once at least one winter has passed. Otherwise the list stays empty and
	/// the "no winter effects" label is shown.
	/// </summary>
	private void RefreshAppliedEffectsSection(Season season)
	{
		this.NoWinterEffectsLabel.Visible = false;
		IGuiService service = Cyrotor.Unity.Framework.Services.GetService<IGuiService>();
		this.effectDescriptions.Clear();
		if (season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
		{
			service.GuiSimulationParser.ParseSimulationDescriptor(season, this.effectDescriptions, null, false, false);
		}
		else if (this.Empire.GetPropertyValue("NumberOfPastWinters") != 0f)
		{
			service.GuiSimulationParser.ParseSimulationDescriptor(this.SeasonService.GetWinterSeason(), this.effectDescriptions, null, false, false);
		}
		if (this.effectDescriptions.Count > 0)
		{
			// The descriptions of the most recently added winter effect are taken to be at the end
			// of the list and are highlighted. For example, with 7 descriptions and 2 from that
			// effect, GetRange(5, 2) is used.
			if (season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter && season.AdditionalSeasonEffects != null && season.AdditionalSeasonEffects.Count > 0)
			{
				SeasonEffect lastAdditionalEffect = season.AdditionalSeasonEffects[season.AdditionalSeasonEffects.Count - 1];
				List<SimulationEffect.EffectDescription> lastEffectDescriptions = new List<SimulationEffect.EffectDescription>();
				service.GuiSimulationParser.ParseSimulationDescriptor(lastAdditionalEffect.SeasonEffectDefinition, lastEffectDescriptions, null, false, false);
				this.AppliedEffectsMapper.EffectDescriptionsToHighlight = this.effectDescriptions.GetRange(this.effectDescriptions.Count - lastEffectDescriptions.Count, lastEffectDescriptions.Count);
			}
			else
			{
				this.AppliedEffectsMapper.EffectDescriptionsToHighlight = null;
			}
			this.AppliedEffectsMapper.LoadEffects(this.effectDescriptions, false);
			// The mapper's height is matched to its effects list so the scroll view can size its
			// content, then scrolled back down.
			AgeTransform mapperTransform = this.AppliedEffectsMapper.GetComponent<AgeTransform>();
			mapperTransform.Height = this.AppliedEffectsMapper.EffectsList.Height;
			this.AppliedEffectsScrollView.ResetDown();
			return;
		}
		this.AppliedEffectsMapper.UnloadEffects();
		this.NoWinterEffectsLabel.Visible = true;
	}
	private void RefreshCandidatesSection(Season season)
	{
		bool hasPastWinter;
		// Voting is hidden before the first winter.
		if (this.Empire.GetPropertyValue("NumberOfPastWinters") < 1f)
		{
			hasPastWinter = false;
		}
		else
		{
			hasPastWinter = true;
		}
		// Both groups start hidden, and exactly one of them is made visible on every path below.
		this.NoAltarCandidatesGroup.Visible = false;
		this.CandidatesGroup.Visible = false;
		if (this.AltarIsBuilt)
		{
			bool isNotWinter = season.SeasonDefinition.SeasonType != Season.ReadOnlyWinter;
			this.CandidatesGroup.Visible = true;
			// Before the first winter, the no-altar group is reused to show the "no first winter"
			// message even though the altar exists.
			if (!hasPastWinter)
			{
				this.NoAltarCandidatesGroup.Visible = true;
				this.CandidatesGroup.Visible = false;
				this.NoAltarCandidatesLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaTopGroupNoFirstWinterDescription");
			}
			// Voting is closed in winter, so a selection carried over from summer is dropped.
			if (this.SelectedSeasonEffectCandidate != null && season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
			{
				this.SelectedSeasonEffectCandidate = null;
			}
			// The vote requires a selection, at least PrayerCost orbs, a season other than winter,
			// and permission to send orders.
			this.VoteSeasonEffectCandidateButton.Enable = (this.SelectedSeasonEffectCandidate != null && this.OrbAccount >= this.PrayerCost && isNotWinter && this.interactionsAllowed);
			this.VoteSeasonEffectCandidateButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%VoteSeasonEffectButtonFormat").Replace("$Value", this.PrayerCost.ToString());
			string content = string.Empty;
			GuiElement guiElement;
			// The tooltip text is looked up from the GUI element named by the tooltip's content
			// key; if none is found, the description stays empty.
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(this.VoteSeasonEffectCandidateButton.AgeTooltip.Content, out guiElement))
			{
				content = guiElement.Description;
			}
			this.VoteSeasonEffectCandidateButton.AgeTooltip.ClientData = new OrbCostTooltipData(this.VoteSeasonEffectCandidateButton.AgeTooltip.Class, this.Empire, this.VoteSeasonEffectCandidateButtonLabel.Text, content);
			// With no past winters, the first-summer group is shown and the candidate table is
			// left untouched.
			if (this.Empire.GetPropertyValue("NumberOfPastWinters") == 0f)
			{
				this.FirstSummerCandidatesGroup.Visible = true;
				return;
			}
			this.FirstSummerCandidatesGroup.Visible = false;
			// In summer or a heat wave, the upcoming winter candidates are shown with live scores.
			// Every other season shows the last winter's candidates read-only.
			if (season.SeasonDefinition.SeasonType == Season.ReadOnlySummer || season.SeasonDefinition.SeasonType == Season.ReadOnlyHeatWave)
			{
				this.CandidatesSectionTitleLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaEffectsPanelTitle");
				List<SeasonEffect> effects = this.SeasonService.GetCandidateEffectsForSeasonType(Season.ReadOnlyWinter);
				// Rows are destroyed and re-reserved only when a new set of candidates is flagged;
				// otherwise the existing rows are refreshed in place.
				if (this.newCandidates)
				{
					this.SeasonEffectCandidatesTable.DestroyAllChildren();
					this.SeasonEffectCandidatesTable.ReserveChildren(effects.Count, this.SeasonEffectCandidatePrefab, "SeasonEffectCandidate");
				}
				this.SeasonEffectCandidatesTable.RefreshChildrenIList<SeasonEffect>(effects, this.setupSeasonEffectCandidateDelegate, true, false);
			}
			else
			{
				this.CandidatesSectionTitleLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaEffectsPanelWinterTitle");
				if (this.newCandidates)
				{
					this.SeasonEffectCandidatesTable.DestroyAllChildren();
					this.SeasonEffectCandidatesTable.ReserveChildren(this.SeasonService.GetLastEffectCandidates(Season.ReadOnlyWinter).Count<SeasonEffect>(), this.SeasonEffectCandidatePrefab, "SeasonEffectCandidate");
				}
				this.SeasonEffectCandidatesTable.RefreshChildrenIList<SeasonEffect>(this.SeasonService.GetLastEffectCandidates(Season.ReadOnlyWinter).ToList<SeasonEffect>(), this.setupSeasonEffectCandidateWinterDelegate, true, false);
			}
			this.EnforceRadio();
			return;
		}
		// Without the altar, the candidate rows are removed, and the message depends on whether a
		// winter has passed.
		this.SeasonEffectCandidatesTable.DestroyAllChildren();
		this.NoAltarCandidatesGroup.Visible = true;
		if (!hasPastWinter)
		{
			this.NoAltarCandidatesLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaTopGroupNoAltarNoFirstWinterDescription");
			return;
		}
		this.NoAltarCandidatesLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaTopGroupNoAltarDescription");
	}
	private void RefreshImmunitySection(Season season)
	{
		this.ReadOnlyImmunityGroup.Visible = false;
		this.BiddingImmunityGroup.Visible = false;
		// The leader name is wrapped in the empire's color key and "#REVERT#" so the label shows
		// it in that color; "none" text is used when no leader index is set.
		string leaderText = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaImmunityWinnerNone");
		if (this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex >= 0)
		{
			Empire empire = (base.Game as Game).Empires[this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex];
			string colorKey;
			AgeUtils.ColorToHexaKey(empire.Color, out colorKey);
			leaderText = colorKey + empire.LocalizedName + "#REVERT#";
		}
		if (this.AltarIsBuilt)
		{
			// Bidding is closed in winter, so only the current leader is shown.
			if (season.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
			{
				this.ReadOnlyImmunityGroup.Visible = true;
				this.ReadOnlyImmunityLeaderLabel.Text = leaderText;
				return;
			}
			this.BiddingImmunityGroup.Visible = true;
			this.ImmunityLeaderLabel.Text = leaderText;
			int bidQuantity = 0;
			if (this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex >= 0)
			{
				// The leader's bid is converted from orbs to whole prayers by integer division,
				// for example 23 orbs / 5 = 4 prayers.
				bidQuantity = this.SeasonService.GetImmunityBid(this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex) / this.PrayerCost;
			}
			this.BidQuantityLabel.Text = bidQuantity.ToString();
			// A leader is shown only one prayer cost for a raise, yet
			// the button's affordability is still checked against outbidCost.
			int outbidCost = (bidQuantity + 1) * this.PrayerCost;
			int displayedCost = outbidCost;
			if (this.Empire.Index == this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex)
			{
				displayedCost = this.PrayerCost;
			}
			this.PrayImmunityButtonLabel.Text = AgeLocalizer.Instance.LocalizeString("%RaiseBidImmunityButtonFormat").Replace("$Value", displayedCost.ToString());
			this.PrayImmunityButton.Enable = (this.DepartmentOfTheTreasury.CanAfford(outbidCost, DepartmentOfTheTreasury.Resources.Orb) && this.interactionsAllowed);
			string title = string.Empty;
			string description = string.Empty;
			GuiElement guiElement;
			// The tooltip key gets a "RaiseBid" suffix when this empire leads and "OutBid"
			// otherwise. The description shows the resulting prayer count (bidQuantity + 1) and
			// outbidCost.
			string content = this.PrayImmunityButton.AgeTooltip.Content;
			if (this.Empire.Index == this.DepartmentOfPlanificationAndDevelopment.LocalWinterImmunityWinnerIndex)
			{
				content += "RaiseBid";
			}
			else
			{
				content += "OutBid";
			}
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement))
			{
				title = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
				description = AgeLocalizer.Instance.LocalizeString(guiElement.Description).Replace("$Bidvalue", (bidQuantity + 1).ToString()).Replace("$OrbCostValue", Mathf.CeilToInt(outbidCost).ToString());
			}
			this.PrayImmunityButton.AgeTooltip.ClientData = new OrbCostTooltipData(this.PrayImmunityButton.AgeTooltip.Class, this.Empire, title, description);
			return;
		}
		// Without the altar, only the read-only leader display is shown.
		this.ReadOnlyImmunityGroup.Visible = true;
		this.ReadOnlyImmunityLeaderLabel.Text = leaderText;
	}
	private void RefreshOrbUnlocksSection()
	{
		this.OrbUnlocksFrame.RefreshFrame();
		ConstructibleElement constructibleElement = null;
		if (this.DepartmentOfScience.OrbUnlockQueue.Peek() != null)
		{
			constructibleElement = this.DepartmentOfScience.OrbUnlockQueue.Peek().ConstructibleElement;
		}
		// float.MaxValue marks "nothing queued" and selects the void-symbol branches below.
		float productionCostWithBonus = float.MaxValue;
		if (constructibleElement != null)
		{
			productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Empire.SimulationObject, constructibleElement, DepartmentOfTheTreasury.Resources.Orb);
		}
		// The transfer is checked as a withdrawal, so the cost is passed as a negative amount by
		// reference.
		float transferAmount = -productionCostWithBonus;
		string tooltipContent;
		string formattedCost = GuiFormater.FormatInstantCost(this.Empire, productionCostWithBonus, DepartmentOfTheTreasury.Resources.Orb, true, 0);
		bool hasPastSeason;
		// This check uses NumberOfPastSeasons, whereas the candidates and year counter use
		// NumberOfPastWinters.
		if (this.Empire.GetPropertyValue("NumberOfPastSeasons") < 1f)
		{
			hasPastSeason = false;
		}
		else
		{
			hasPastSeason = true;
		}
		if (this.AltarIsBuilt)
		{
			if (productionCostWithBonus != float.MaxValue)
			{
				this.BuyoutCostLabel.Text = formattedCost;
				if (this.DepartmentOfTheTreasury.IsTransferOfResourcePossible(this.Empire, DepartmentOfTheTreasury.Resources.Orb, ref transferAmount))
				{
					this.BuyoutButton.AgeTransform.Enable = true;
					this.BuyoutButton.AgeTransform.Alpha = 1f;
					if (hasPastSeason)
					{
						tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutAvailableFormat").Replace("$Cost", formattedCost);
					}
					else
					{
						tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoFirstWinterDescription");
					}
				}
				else
				{
					this.BuyoutButton.AgeTransform.Enable = false;
					this.BuyoutButton.AgeTransform.Alpha = 0.5f;
					if (hasPastSeason)
					{
						tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutUnavailableFormat").Replace("$Cost", formattedCost);
					}
					else
					{
						tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoFirstWinterDescription");
					}
				}
			}
			else
			{
				this.BuyoutButton.AgeTransform.Enable = false;
				this.BuyoutButton.AgeTransform.Alpha = 0.5f;
				this.BuyoutCostLabel.Text = "%ResearchVoidSymbol";
				if (hasPastSeason)
				{
					tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoSelectionDescription");
				}
				else
				{
					tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoFirstWinterDescription");
				}
			}
		}
		else
		{
			this.BuyoutButton.AgeTransform.Enable = false;
			this.BuyoutButton.AgeTransform.Alpha = 0.5f;
			if (hasPastSeason)
			{
				tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoAltarDescription");
			}
			else
			{
				tooltipContent = AgeLocalizer.Instance.LocalizeString("%OrbUnlockBuyoutNoAltarNoFirstWinterDescription");
			}
			if (productionCostWithBonus != float.MaxValue)
			{
				this.BuyoutCostLabel.Text = formattedCost;
			}
			else
			{
				this.BuyoutCostLabel.Text = "%ResearchVoidSymbol";
			}
		}
		// Rotates the background by one 30-degree step to the next multiple of 30. A tilt of 45
		// goes to 45 + (30 − 15) = 60, and a tilt of 60 goes to 90. A tilt above 330 restarts at
		// 0, so 345 becomes 0 → 30.
		if (this.BuyoutButton.AgeTransform.Enable)
		{
			this.BuyoutIcon.AgeTransform.Visible = true;
			this.BuyoutIconDisabled.AgeTransform.Visible = false;
			float startTiltAngle = this.BuyoutBackgroundRotation.AgeTransform.TiltAngle;
			if (startTiltAngle > 330f)
			{
				startTiltAngle = 0f;
			}
			float endTiltAngle = startTiltAngle + (30f - startTiltAngle % 30f);
			this.BuyoutBackgroundRotation.StartTiltAngle = startTiltAngle;
			this.BuyoutBackgroundRotation.EndTiltAngle = endTiltAngle;
			this.BuyoutBackgroundRotation.StartAnimation();
		}
		else
		{
			this.BuyoutIcon.AgeTransform.Visible = false;
			this.BuyoutIconDisabled.AgeTransform.Visible = true;
		}
		// The tooltip is only written when the button has one.
		AgeTooltip ageTooltip = this.BuyoutButton.AgeTransform.AgeTooltip;
		if (ageTooltip != null)
		{
			this.BuyoutButton.AgeTransform.AgeTooltip.Content = tooltipContent;
		}
		// The year counter shows the number of past winters.
		this.YearCounterLabel.Text = AgeLocalizer.Instance.LocalizeString("%AltarOfAurigaYearCounterFormat").Replace("$Value", this.Empire.GetPropertyValue("NumberOfPastWinters").ToString());
	}
	/// <summary>
	/// newCandidates is set even while hidden, so the table is rebuilt on the next visible refresh.
	/// The orb unlock progression is refreshed right away.
	/// </summary>
	private void SeasonService_SeasonChange(object sender, SeasonChangeEventArgs e)
	{
		this.newCandidates = true;
		if (base.IsVisible)
		{
			this.NeedRefresh = true;
		}
		this.OrbUnlocksFrame.RefreshProgression();
	}
	/// <summary>
	/// Scores are recomputed for the whole candidate list for every row. Ties count: for scores [3,
	/// 5, 5], the max is 5 with count 2, so both rows with 5 are marked winners and flagged as
	/// tied. With an empty list, maxScore stays 0.
	/// </summary>
	private void SetupSeasonEffectCandidate(AgeTransform tableItem, SeasonEffect seasonEffect, int index)
	{
		GuiSeasonEffectCandidateItem candidateItem = tableItem.GetComponent<GuiSeasonEffectCandidateItem>();
		List<int> scores = new List<int>();
		Season currentSeason = this.SeasonService.GetCurrentSeason();
		foreach (SeasonEffect effect in this.seasonService.GetCandidateEffectsForSeasonType(Season.ReadOnlyWinter))
		{
			scores.Add(this.seasonService.GetSeasonEffectDisplayedScoreForEmpire(this.Empire, effect));
		}
		bool isUsable = currentSeason.SeasonDefinition.SeasonType != Season.ReadOnlyWinter;
		bool isWinner = false;
		int maxScore = 0;
		int maxScoreCount = 0;
		if (scores.Count > 0)
		{
			maxScore = scores.Max();
		}
		foreach (int score in scores)
		{
			if (score == maxScore)
			{
				maxScoreCount++;
			}
		}
		if (this.seasonService.GetSeasonEffectDisplayedScoreForEmpire(this.Empire, seasonEffect) == maxScore)
		{
			isWinner = true;
		}
		// scores[index] assumes the row order matches the service's candidate order. Rows past the
		// end of the list are shown with score 0 and neither interactive nor winning.
		if (index < scores.Count)
		{
			candidateItem.RefreshContent(base.gameObject, seasonEffect, scores[index], this.OrbAccount, index, this.interactionsAllowed, isUsable, isWinner, maxScoreCount > 1);
			return;
		}
		candidateItem.RefreshContent(base.gameObject, seasonEffect, 0, this.OrbAccount, index, false, false, false, false);
	}
	/// <summary>
	/// Rows for past winter candidates are always read-only and never flagged as tied; any row with
	/// the top score is marked as a winner. A null effect leaves the row untouched.
	/// </summary>
	private void SetupSeasonEffectCandidateWinter(AgeTransform tableItem, SeasonEffect seasonEffect, int index)
	{
		GuiSeasonEffectCandidateItem candidateItem = tableItem.GetComponent<GuiSeasonEffectCandidateItem>();
		if (seasonEffect != null)
		{
			bool isWinner = false;
			List<int> scores = new List<int>();
			foreach (SeasonEffect effect in this.seasonService.GetLastEffectCandidates(Season.ReadOnlyWinter))
			{
				scores.Add(this.seasonService.GetLastSeasonEffectDisplayedScoreForEmpire(this.Empire, effect));
			}
			int maxScore = scores.Max();
			if (this.seasonService.GetLastSeasonEffectDisplayedScoreForEmpire(this.Empire, seasonEffect) == maxScore)
			{
				isWinner = true;
			}
			candidateItem.RefreshContent(base.gameObject, seasonEffect, this.seasonService.GetLastSeasonEffectDisplayedScoreForEmpire(this.Empire, seasonEffect), this.OrbAccount, index, false, false, isWinner, false);
		}
	}
	/// <summary>
	/// The prayer count used when no immunity leader exists.
	/// </summary>
	public static readonly int MinimumImmunityPrayerQuantity = 1;
	/// <summary>
	/// The simulation tag that AltarIsBuilt looks for on district simulation objects.
	/// </summary>
	public static readonly string DistrictImprovementAltarOfAurigaTagName = "DistrictImprovementAltarOfAuriga";
	public Transform SeasonEffectCandidatePrefab;
	public AgePrimitiveLabel CandidatesSectionTitleLabel;
	public AgeTransform NoAltarCandidatesGroup;
	public AgePrimitiveLabel NoAltarCandidatesLabel;
	public AgeTransform CandidatesGroup;
	public AgeTransform SeasonEffectCandidatesTable;
	public AgeTransform VoteSeasonEffectCandidateButton;
	public AgePrimitiveLabel VoteSeasonEffectCandidateButtonLabel;
	public AgeTransform FirstSummerCandidatesGroup;
	public AgeTransform ReadOnlyImmunityGroup;
	public AgeTransform BiddingImmunityGroup;
	public GuiEffectMapper AppliedEffectsMapper;
	public AgeControlScrollView AppliedEffectsScrollView;
	public AgeTransform NoWinterEffectsLabel;
	public AgePrimitiveLabel ReadOnlyImmunityLeaderLabel;
	public AgePrimitiveLabel ImmunityLeaderLabel;
	public AgePrimitiveLabel BidQuantityLabel;
	public AgeTransform PrayImmunityButton;
	public AgePrimitiveLabel PrayImmunityButtonLabel;
	public AgePrimitiveLabel PrayerCostLabel;
	public OrbUnlocksFrame OrbUnlocksFrame;
	public AgeControlButton BuyoutButton;
	public AgePrimitiveLabel BuyoutCostLabel;
	public AgePrimitiveImage BuyoutIcon;
	public AgePrimitiveImage BuyoutIconDisabled;
	public AgeModifierRotation BuyoutBackgroundRotation;
	public AgePrimitiveLabel YearCounterLabel;
	public AgeTransform LayoutGroup;
	public AgeControlToggle LayoutToggle;
	public AgeControlButton SaveLayoutButton;
	private IEndTurnService endTurnService;
	private ISeasonService seasonService;
	private DepartmentOfTheTreasury departmentOfTheTreasury;
	private DepartmentOfPlanificationAndDevelopment departmentOfPlanificationAndDevelopment;
	private DepartmentOfScience departmentOfScience;
	private DepartmentOfTheInterior departmentOfTheInterior;
	/// <summary>
	/// Cached in OnLoad and cleared in OnUnload; they are passed to RefreshChildrenIList for the
	/// summer and winter tables.
	/// </summary>
	private AgeTransform.RefreshTableItem<SeasonEffect> setupSeasonEffectCandidateDelegate;
	private AgeTransform.RefreshTableItem<SeasonEffect> setupSeasonEffectCandidateWinterDelegate;
	/// <summary>
	/// Reused across refreshes and cleared at the start of each RefreshAppliedEffectsSection.
	/// </summary>
	private List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
	/// <summary>
	/// Mirrors CanSendOrders, except that it is forced false while a vote order awaits its
	/// response.
	/// </summary>
	private bool interactionsAllowed = true;
	/// <summary>
	/// Starts at 5 and is replaced by the season service's cost, rounded up, in OnLoadGame and on
	/// each visible refresh.
	/// </summary>
	private int prayerCost = 5;
	/// <summary>
	/// When true, the next candidate refresh destroys and re-reserves the table rows. It is set by
	/// Bind, OnLoadGame and season changes.
	/// </summary>
	private bool newCandidates;
}
