/*
 * Shows one battle unit's card during an encounter and lets the active player pick that unit's
 * targeting strategy. Bind attaches a WorldBattleUnit, subscribes to its property-change and death
 * events, wraps it in a GuiHero or GuiUnit, tints the frame with the empire colour and sets up the
 * strategy toggles. OnShow passes that wrapper to the four feature sub-panels, so Bind must run
 * before the card is shown. Event handlers and OnShow only set NeedRefresh, and the refresh loop
 * enabled in OnLoad then runs RefreshContent, which stacks the sub-panels vertically and resizes
 * the card.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class BattleUnitCard : GuiPanel
{
	/// <summary>
	/// The setter moves both event subscriptions from the old unit to the new one, so a rebound
	/// card stops reacting to the previous unit; assigning null only unsubscribes. Only Bind and
	/// Unbind assign it.
	/// </summary>
	public WorldBattleUnit WorldBattleUnit
	{
		get
		{
			return this.worldBattleUnit;
		}
		private set
		{
			if (this.worldBattleUnit != null)
			{
				this.worldBattleUnit.EncounterUnit.SimulationPropertyChanged -= this.EncounterUnit_SimulationPropertyChanged;
				this.worldBattleUnit.UnitDie -= this.WorldBattleUnit_UnitDie;
			}
			this.worldBattleUnit = value;
			if (this.worldBattleUnit != null)
			{
				this.worldBattleUnit.EncounterUnit.SimulationPropertyChanged += this.EncounterUnit_SimulationPropertyChanged;
				this.worldBattleUnit.UnitDie += this.WorldBattleUnit_UnitDie;
			}
		}
	}

	private GuiUnit GuiUnit { get; set; }

	/// <summary>
	/// worldBattleUnit must be non-null, because its EncounterUnit is read right after assignment.
	/// An earlier unit is unbound first, which drops the old GuiUnit and the old subscriptions.
	/// </summary>
	public void Bind(WorldBattleUnit worldBattleUnit)
	{
		if (this.WorldBattleUnit != null)
		{
			this.Unbind();
		}
		this.WorldBattleUnit = worldBattleUnit;
		// Heroes get a GuiHero and other units a plain GuiUnit, both built from the unit and the
		// encounter's duplicated simulation object.
		if (worldBattleUnit.EncounterUnit.UnitCurrentSnapshot.IsHero())
		{
			this.GuiUnit = new GuiHero(worldBattleUnit.Unit, worldBattleUnit.EncounterUnit.UnitDuplicatedSimulationObject);
		}
		else
		{
			this.GuiUnit = new GuiUnit(worldBattleUnit.Unit, worldBattleUnit.EncounterUnit.UnitDuplicatedSimulationObject);
		}
		// The colour is resolved against the active player's empire. Alpha is then forced to 0.5,
		// so the frame and both header backgrounds show half-transparent.
		Color color = this.GuiUnit.GetEmpireColor(this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		color.a = 0.5f;
		this.FactionColorFrameImage.TintColor = color;
		this.HeaderTitleBackground.TintColor = color;
		this.HeaderCategoryBackground.TintColor = color;
		// Strategy toggles appear only for units of the active player's empire; for any other unit
		// the whole container is hidden.
		if (this.IsControlledByPlayer())
		{
			this.StrategiesContainer.Visible = true;
			// The toggles stay visible but disabled unless the battle is in progress and in its
			// targeting phase. Their states mirror the unit's current strategy string, and a
			// strategy matching none of the three leaves all of them off.
			bool enable = this.WorldBattleUnit.WorldEncounter.Encounter.EncounterState == EncounterState.BattleIsInProgress && this.WorldBattleUnit.WorldEncounter.Encounter.IsInTargetingPhase();
			this.OffensiveToggle.AgeTransform.Enable = enable;
			this.DefensiveToggle.AgeTransform.Enable = enable;
			this.HoldPositionToggle.AgeTransform.Enable = enable;
			this.OffensiveToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyOffense");
			this.DefensiveToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyDefense");
			this.HoldPositionToggle.State = (this.WorldBattleUnit.EncounterUnit.Strategy == "BattleTargetingStrategyHoldPosition");
		}
		else
		{
			this.StrategiesContainer.Visible = false;
		}
	}

	public void Unbind()
	{
		this.GuiUnit = null;
		this.WorldBattleUnit = null;
	}

	/// <summary>
	/// Does nothing while hidden. The foreground image is fully transparent for a unit that is
	/// ready to play and opaque otherwise.
	/// </summary>
	public override void RefreshContent()
	{
		if (!base.IsVisible)
		{
			return;
		}
		base.RefreshContent();
		if (this.WorldBattleUnit.IsReadyToPlay)
		{
			this.ForegroundImage.AgeTransform.Alpha = 0f;
		}
		else
		{
			this.ForegroundImage.AgeTransform.Alpha = 1f;
		}
		// The attributes panel and effects list refresh before the layout pass, because their
		// heights feed the positions below.
		this.panelFeatureAttributes.RefreshContent();
		this.BattleEffectsEnumerator.RefreshContent(this.WorldBattleUnit);
		// Gap between sections: 2 times the upscale factor, so a factor of 1.5 gives 3. With the
		// header at Y 0 and 40 high, attributes start at 0 + 40 + 3 = 43.
		float sectionSpacing = 2f * AgeUtils.CurrentUpscaleFactor();
		this.panelFeatureAttributes.AgeTransform.Y = this.panelFeatureHeader.AgeTransform.Y + this.panelFeatureHeader.AgeTransform.Height + sectionSpacing;
		// Each section's Y depends on the section above it, so these assignments must stay in
		// top-to-bottom order.
		this.panelFeatureCapacities.AgeTransform.Y = this.panelFeatureAttributes.AgeTransform.Y + this.panelFeatureAttributes.AgeTransform.Height + sectionSpacing;
		base.AgeTransform.StartNewMesh = true;
		this.BattleEffectsEnumerator.AgeTransform.Y = this.panelFeatureCapacities.AgeTransform.Y + this.panelFeatureCapacities.AgeTransform.Height + sectionSpacing;
		this.panelFeatureExperience.AgeTransform.Y = this.BattleEffectsEnumerator.AgeTransform.Y + this.BattleEffectsEnumerator.AgeTransform.Height + sectionSpacing;
		this.StrategiesContainer.Y = this.panelFeatureExperience.AgeTransform.Y + this.panelFeatureExperience.AgeTransform.Height + sectionSpacing;
		// The card ends at the bottom of the strategies container when it is shown, otherwise at
		// the bottom of the experience panel.
		if (this.StrategiesContainer.Visible)
		{
			base.AgeTransform.Height = this.StrategiesContainer.Y + this.StrategiesContainer.Height;
		}
		else
		{
			base.AgeTransform.Height = this.panelFeatureExperience.AgeTransform.Y + this.panelFeatureExperience.AgeTransform.Height;
		}
	}

	/// <summary>
	/// Mirrors the card's horizontal start offset and moves the health animation to the left edge.
	/// A second call flips StartX back, but the animation stays attached left.
	/// </summary>
	public void SetRightSide()
	{
		this.PositionModifier.StartX = -this.PositionModifier.StartX;
		this.HealthChangeAnimation.AgeTransform.AttachRight = false;
		this.HealthChangeAnimation.AgeTransform.AttachLeft = true;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		
		// Each sub-panel receives a single-space string and the GuiUnit created by Bind.
		this.panelFeatureHeader.Show(new object[] { " ", this.GuiUnit});
		this.panelFeatureAttributes.Show(new object[] { " ", this.GuiUnit});
		this.panelFeatureCapacities.Show(new object[] { " ", this.GuiUnit});
		this.panelFeatureExperience.Show(new object[] { " ", this.GuiUnit});
		this.HealthChangeAnimation.Hide();
		this.NeedRefresh = true;
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// NeedRefresh is cleared before Unbind, so the refresh loop does not run RefreshContent
		// against a null unit.
		this.NeedRefresh = false;
		this.Unbind();
		this.HealthChangeAnimation.Hide();
		this.panelFeatureHeader.Hide(instant);
		this.panelFeatureAttributes.Hide(instant);
		this.panelFeatureCapacities.Hide(instant);
		this.panelFeatureExperience.Hide(instant);
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Bind, IsControlledByPlayer and ChangeUnitStrategy all read the active player controller
		// through this service.
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null);
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepositoryService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		base.UseRefreshLoop = true;
		
		// The four sub-panels are found among this object's children, and the attributes panel is
		// switched to the battlefield attribute class before any of them load.
		this.panelFeatureHeader = base.GetComponentInChildren<PanelFeatureHeader>();
		this.panelFeatureAttributes = base.GetComponentInChildren<PanelFeatureAttributes>();
		this.panelFeatureCapacities = base.GetComponentInChildren<PanelFeatureCapacities>();
		this.panelFeatureExperience = base.GetComponentInChildren<PanelFeatureExperience>();

		this.panelFeatureAttributes.ForceAttributesClass("ClassUnitBattlefield");
		
		this.panelFeatureHeader.Load();
		this.panelFeatureAttributes.Load();
		this.panelFeatureCapacities.Load();
		this.panelFeatureExperience.Load();

		this.HealthChangeAnimation.Load();
		yield break;
	}

	protected override void OnUnload()
	{
		this.HealthChangeAnimation.Unload();
		this.HealthChangeAnimation = null;
		
		this.panelFeatureHeader = null;
		this.panelFeatureAttributes = null;
		this.panelFeatureCapacities = null;
		this.panelFeatureExperience = null;

		base.OnUnload();
	}

	private bool IsControlledByPlayer()
	{
		// Compares the unit's empire with the active player's empire.
		return this.WorldBattleUnit.EncounterUnit.Empire == this.playerControllerRepositoryService.ActivePlayerController.Empire;
	}

	/// <summary>
	/// The three toggle callbacks keep the toggles mutually exclusive. Each updates the toggles at
	/// once, then asks ChangeUnitStrategy to post the matching order.
	/// </summary>
	private void OnToggleOffensiveCB(GameObject obj)
	{
		this.OffensiveToggle.State = true;
		this.DefensiveToggle.State = false;
		this.HoldPositionToggle.State = false;
		this.ChangeUnitStrategy("BattleTargetingStrategyOffense");
	}

	private void OnToggleDefensiveCB(GameObject obj)
	{
		this.OffensiveToggle.State = false;
		this.DefensiveToggle.State = true;
		this.HoldPositionToggle.State = false;
		this.ChangeUnitStrategy("BattleTargetingStrategyDefense");
	}

	private void OnToggleHoldPositionCB(GameObject obj)
	{
		this.OffensiveToggle.State = false;
		this.DefensiveToggle.State = false;
		this.HoldPositionToggle.State = true;
		this.ChangeUnitStrategy("BattleTargetingStrategyHoldPosition");
	}

	private void ChangeUnitStrategy(StaticString strategy)
	{
		// An order is posted only when the strategy actually differs, so clicking the current
		// strategy again sends nothing. The order names the encounter, contender and unit by GUID.
		if (this.WorldBattleUnit.EncounterUnit.Strategy != strategy)
		{
			OrderChangeUnitStrategy order = new OrderChangeUnitStrategy(this.WorldBattleUnit.WorldEncounter.Encounter.GUID, this.WorldBattleUnit.EncounterUnit.Contender.GUID, this.WorldBattleUnit.Unit.GUID, strategy);
			this.playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
		}
	}

	private void EncounterUnit_SimulationPropertyChanged(object sender, EncounterUnitPropertyChangedEventArgs e)
	{
		// Events arriving while hidden are ignored. A health change also plays the health
		// animation with the new value, the difference and the GuiUnit's attacking hit info.
		if (base.IsVisible)
		{
			if (e.PropertyName == SimulationProperties.Health)
			{
				this.HealthChangeAnimation.Show(e.NewValue, e.DiffValue, this.GuiUnit.AttackingHitInfo, GuiPanel.IconSize.Large);
			}
			this.NeedRefresh = true;
		}
	}

	private void WorldBattleUnit_UnitDie(object sender, WorldBattleUnitDieEventArgs e)
	{
		// Death only schedules a refresh; the card stays bound to the unit.
		this.NeedRefresh = true;
	}

	[SerializeField]
	public AgePrimitiveImage FactionColorFrameImage;

	[SerializeField]
	public AgePrimitiveImage HeaderTitleBackground;

	[SerializeField]
	public AgePrimitiveImage HeaderCategoryBackground;

	[SerializeField]
	public AgePrimitiveImage ForegroundImage;

	[SerializeField]
	public AgeTransform StrategiesContainer;

	[SerializeField]
	public AgeControlToggle OffensiveToggle;

	[SerializeField]
	public AgeControlToggle DefensiveToggle;

	[SerializeField]
	public AgeControlToggle HoldPositionToggle;

	[SerializeField]
	public HealthChangeAnimation HealthChangeAnimation;

	[SerializeField]
	public AgeModifierPosition PositionModifier;

	[SerializeField]
	public BattleEffectsEnumerator BattleEffectsEnumerator;

	/// <summary>
	/// The four sub-panel fields are set in OnLoad and cleared in OnUnload.
	/// </summary>
	private PanelFeatureHeader panelFeatureHeader;
	private PanelFeatureAttributes panelFeatureAttributes;
	private PanelFeatureCapacities panelFeatureCapacities;
	private PanelFeatureExperience panelFeatureExperience;

	private WorldBattleUnit worldBattleUnit;
	private IPlayerControllerRepositoryService playerControllerRepositoryService;
}
