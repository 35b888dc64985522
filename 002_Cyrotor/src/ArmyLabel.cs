/*
 * Shows one army's on-map label: a shield with the faction symbol, the unit count, status icons
 * and a terrain-damage flash. Bind wraps the army in a GuiGarrison, and the GuiGarrison setter
 * moves event subscriptions from the old army and its units to the new one. Unbind clears the
 * garrison through that same setter and resets the damage animation. A layer panel calls
 * RefreshContent to copy the army's current state into the widgets. Unit-collection and hero
 * events keep the per-unit subscriptions current, and a damage event from a subscribed unit
 * restarts the damage animations.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.ComponentModel;
using UnityEngine;

public class ArmyLabel : MonoBehaviour
{
	/// <summary>
	/// Army and unit subscriptions are added and removed only in this setter. Assigning null, as
	/// Unbind does, detaches every handler from the previous army, so its events no longer reach a
	/// label that has moved on.
	/// </summary>
	public GuiGarrison GuiGarrison
	{
		get
		{
			return this.guiGarrison;
		}
		private set
		{
			// The old army must be unsubscribed before the field is replaced, because it cannot be
			// reached afterwards. The loop covers the units present at that moment. Units added
			// later are subscribed by Army_StandardUnitCollectionChange, and heroes by
			// Army_HeroChange.
			if (this.guiGarrison != null)
			{
				this.GuiGarrison.Army.StandardUnitCollectionChange -= this.Army_StandardUnitCollectionChange;
				this.GuiGarrison.Army.HeroChange -= this.Army_HeroChange;
				foreach (Unit unit in this.guiGarrison.Army.Units)
				{
					unit.WorldTerrainDamageReceived -= this.Unit_WorldTerrainDamageReceived;
				}
			}
			this.guiGarrison = value;
			if (this.guiGarrison != null)
			{
				this.GuiGarrison.Army.StandardUnitCollectionChange += this.Army_StandardUnitCollectionChange;
				this.GuiGarrison.Army.HeroChange += this.Army_HeroChange;
				foreach (Unit unit in this.guiGarrison.Army.Units)
				{
					unit.WorldTerrainDamageReceived += this.Unit_WorldTerrainDamageReceived;
				}
			}
		}
	}

	public GuiEmpire GuiEmpire { get; private set; }

	/// <summary>
	/// Each read does two service lookups and resolves the active player's empire again. The cast
	/// gives null if that empire is not an Empire. RefreshContent reads this property several times
	/// per call.
	/// </summary>
	public Empire PlayerEmpire
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(playerControllerRepositoryService != null);
			return playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		}
	}

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	/// <summary>
	/// Binding the same army again does nothing, so the panel can call this every frame. For a
	/// different army, modifiers and scale are reset first so a pulse left from the previous army
	/// does not carry over. Unbind then detaches the old garrison before the new one is built.
	/// </summary>
	public void Bind(Army army, IGuiPanelHelper helper, IGuiService guiService)
	{
		if (this.GuiGarrison == null || this.GuiGarrison.Army != army)
		{
			this.AgeTransform.ResetAllModifiers(true, false);
			this.AgeTransform.UniformScale = 1f;
			this.Unbind();
			this.GuiGarrison = new GuiGarrison(army);
			this.GuiEmpire = this.GuiGarrison.GuiEmpire;
			IGameService gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			this.playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			this.ShieldTooltip.Class = "Army";
			// If no GameWorldScreen is found, the tooltip keeps whatever anchor it already had.
			GameWorldScreen guiPanel = guiService.GetGuiPanel<GameWorldScreen>();
			if (guiPanel != null)
			{
				this.ShieldTooltip.Anchor = guiPanel.GetTooltipAnchor();
				this.ShieldTooltip.AnchorMode = guiPanel.GetTooltipAnchorMode();
			}
		}
	}

	/// <summary>
	/// Besides dropping the garrison, this hides the damage icon and zeroes all three damage
	/// alphas, so a reused label shows no leftover flash. On an already unbound label it only
	/// repeats these resets.
	/// </summary>
	public void Unbind()
	{
		if (this.playerControllerRepository != null)
		{
			this.playerControllerRepository = null;
		}
		this.GuiGarrison = null;
		this.ShieldTooltip.ClientData = null;
		this.TerrainDamageIconAlpha.AgeTransform.Visible = false;
		this.TerrainDamageIconAlpha.AgeTransform.Alpha = 0f;
		this.TerrainDamageIconFlashAlpha.AgeTransform.Alpha = 0f;
		this.TerrainDamageHitInfoAlpha.AgeTransform.Alpha = 0f;
	}

	/// <summary>
	/// Nothing changes while the label is unbound or the garrison's GUID is invalid. A privateer
	/// army belonging to another empire shows the generic roaming-army key instead of its own name.
	/// </summary>
	public void RefreshContent()
	{
		if (this.GuiGarrison == null || !this.GuiGarrison.GUID.IsValid)
		{
			return;
		}
		Army army = this.GuiGarrison.Army;
		this.ShieldTooltip.Content = ((!army.IsPrivateers || army.Empire == this.PlayerEmpire) ? this.GuiGarrison.LocalizedName : "%RoamingArmyTitle");
		this.ShieldTooltip.ClientData = army;
		if (this.GuiEmpire != null)
		{
			// Privateer armies get the shared privateers colour on the background instead of their
			// empire's colour.
			this.ArmyBackgroundIcon.TintColor = ((!army.IsPrivateers) ? this.GuiEmpire.Color : Game.PrivateersColor);
			this.FactionSymbol.TintColor = this.GuiGarrison.GetEmpireColor(this.PlayerEmpire);
			this.UnitsNumber.Text = GuiFormater.FormatGui(army.StandardUnits.Count);
			if (army.IsPrivateers)
			{
				if (army.IsFomorian)
				{
					this.FactionSymbol.Image = AgeManager.Instance.FindDynamicTexture("minorFactionFomoriansLogoSmall", false);
				}
				else
				{
					this.FactionSymbol.Image = AgeManager.Instance.FindDynamicTexture("minorFactionLogoSmall", false);
				}
			}
			else
			{
				this.FactionSymbol.Image = this.GuiGarrison.GetFactionIcon(GuiPanel.IconSize.LogoLarge, this.PlayerEmpire);
			}
			// Encounter icons take priority. The pillaging, dismantling and bombarding icons
			// appear only when neither encounter icon is shown, and those three can appear
			// together. ShowDamageIcon later reads these visibilities to place itself.
			this.PartOfEncounterIcon.AgeTransform.Visible = (army.Encounter != null);
			this.LockedByEncounterIcon.AgeTransform.Visible = (army.ExternalEncounters.Count > 0);
			this.PillagingIcon.AgeTransform.Visible = (!this.PartOfEncounterIcon.AgeTransform.Visible && !this.LockedByEncounterIcon.AgeTransform.Visible && army.PillageTarget.IsValid);
			this.DismantlingDeviceIcon.AgeTransform.Visible = (!this.PartOfEncounterIcon.AgeTransform.Visible && !this.LockedByEncounterIcon.AgeTransform.Visible && army.IsDismantlingDevice);
			this.BombardingIcon.AgeTransform.Visible = (!this.PartOfEncounterIcon.AgeTransform.Visible && !this.LockedByEncounterIcon.AgeTransform.Visible && army.IsBombarding);
			this.RetaliationGroup.Visible = army.HasBeenHitByTower;
			this.HealGroup.Visible = army.HasBeenHealedByTower;
			this.BlackSpotGroup.Visible = army.Empire.SimulationObject.Tags.Contains(DiplomaticAbilityDefinition.BlackSpotVictim);
		}
		// The default army textures are set first, and naval armies then replace all three with
		// fleet textures.
		this.ArmyForegroundIcon.Image = AgeManager.Instance.FindDynamicTexture("ArmyLabelForeground", false);
		this.ArmySelectionIcon.Image = AgeManager.Instance.FindDynamicTexture("ArmyLabelSelection", false);
		this.ArmyBackgroundIcon.Image = AgeManager.Instance.FindDynamicTexture("ArmyLabelBackground", false);
		if (army.IsNaval)
		{
			this.ArmyForegroundIcon.Image = AgeManager.Instance.FindDynamicTexture("FleetLabelForeground", false);
			this.ArmySelectionIcon.Image = AgeManager.Instance.FindDynamicTexture("FleetLabelSelection", false);
			this.ArmyBackgroundIcon.Image = AgeManager.Instance.FindDynamicTexture("FleetLabelBackground", false);
		}
	}

	private void Army_ArmyHitByTower(object sender, EventArgs e)
	{
		this.RefreshContent();
	}

	/// <summary>
	/// This requires an AgeModifierScale on the label's transform. An Add event grows the pulse
	/// target to 1.4 and subscribes the new unit. Any other action shrinks it to 0.7 and
	/// unsubscribes the element. StartAllModifiers then plays the pulse.
	/// </summary>
	private void Army_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		AgeModifierScale scaleModifier = this.AgeTransform.GetComponent<AgeModifierScale>();
		if (e.Action == CollectionChangeAction.Add)
		{
			scaleModifier.EndScale = 1.4f;
			(e.Element as Unit).WorldTerrainDamageReceived += this.Unit_WorldTerrainDamageReceived;
		}
		else
		{
			scaleModifier.EndScale = 0.7f;
			(e.Element as Unit).WorldTerrainDamageReceived -= this.Unit_WorldTerrainDamageReceived;
		}
		this.AgeTransform.StartAllModifiers(true, false);
	}

	/// <summary>
	/// Moves the damage subscription from the outgoing hero to the incoming one. Either side may be
	/// null, for example when a hero is first assigned or removed.
	/// </summary>
	private void Army_HeroChange(object sender, HeroChangeEventArgs e)
	{
		if (e.LastHero != null)
		{
			e.LastHero.WorldTerrainDamageReceived -= this.Unit_WorldTerrainDamageReceived;
		}
		if (e.NewHero != null)
		{
			e.NewHero.WorldTerrainDamageReceived += this.Unit_WorldTerrainDamageReceived;
		}
	}

	private void OnDestroy()
	{
		this.Unbind();
	}

	/// <summary>
	/// Adds a cursor key named after this type's full name, which OnMouseLeaveCB removes. Enter and
	/// leave must pair, or the key stays registered.
	/// </summary>
	private void OnMouseEnterCB()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(mouseCursorService != null);
		mouseCursorService.AddKey(base.GetType().ToString());
	}

	private void OnMouseLeaveCB()
	{
		IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
		Diagnostics.Assert(mouseCursorService != null);
		mouseCursorService.RemoveKey(base.GetType().ToString());
	}

	private void OnSelectArmyCB()
	{
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null)
		{
			// This assumes the label is bound, since GuiGarrison is dereferenced directly.
			viewService.SelectAndCenter(this.GuiGarrison.Army, true);
		}
	}

	private void Unit_WorldTerrainDamageReceived(object sender, EventArgs e)
	{
		this.ShowDamageIcon();
	}

	/// <summary>
	/// Resetting CurrentTime to 0 makes repeated hits restart the animations rather than continue
	/// them.
	/// </summary>
	private void ShowDamageIcon()
	{
		this.TerrainDamageIconAlpha.AgeTransform.Visible = true;
		this.TerrainDamageIconAlpha.CurrentTime = 0f;
		this.TerrainDamageIconAlpha.StartAnimation();
		this.TerrainDamageIconFlashAlpha.CurrentTime = 0f;
		this.TerrainDamageIconFlashAlpha.StartAnimation();
		this.TerrainDamageHitInfoAlpha.CurrentTime = 0f;
		this.TerrainDamageHitInfoAlpha.StartAnimation();
		// When any status icon is showing, the damage icon is lifted by the encounter icon's
		// height. For example, a 24-pixel icon gives PixelOffsetBottom 24. With no status icon the
		// offset is 0.
		if (this.PartOfEncounterIcon.AgeTransform.Visible || this.LockedByEncounterIcon.AgeTransform.Visible || this.PillagingIcon.AgeTransform.Visible || this.BombardingIcon.AgeTransform.Visible || this.DismantlingDeviceIcon.AgeTransform.Visible)
		{
			this.TerrainDamageIconAlpha.AgeTransform.PixelOffsetBottom = this.PartOfEncounterIcon.AgeTransform.Height;
		}
		else
		{
			this.TerrainDamageIconAlpha.AgeTransform.PixelOffsetBottom = 0f;
		}
	}

	/// <summary>
	/// Widget references read by the methods above. This class never assigns them.
	/// </summary>
	public AgeTransform AgeTransform;

	public AgeTransform ShieldGroup;

	public AgeTooltip ShieldTooltip;

	public AgeControlButton SelectionButton;

	public AgePrimitiveLabel UnitsNumber;

	public AgePrimitiveImage FactionSymbol;

	public AgePrimitiveImage ArmyBackgroundIcon;

	public AgePrimitiveImage ArmyForegroundIcon;

	public AgePrimitiveImage ArmySelectionIcon;

	public AgePrimitiveImage PartOfEncounterIcon;

	public AgePrimitiveImage LockedByEncounterIcon;

	public AgePrimitiveImage PillagingIcon;

	public AgePrimitiveImage DismantlingDeviceIcon;

	public AgePrimitiveImage BombardingIcon;

	/// <summary>
	/// ShowDamageIcon restarts these three alpha modifiers together, and Unbind zeroes them
	/// together.
	/// </summary>
	public AgeModifierAlpha TerrainDamageIconAlpha;

	public AgeModifierAlpha TerrainDamageIconFlashAlpha;

	public AgeModifierAlpha TerrainDamageHitInfoAlpha;

	public AgeTransform HealGroup;

	public AgeTransform RetaliationGroup;

	public AgeTransform BlackSpotGroup;

	/// <summary>
	/// Backing field for GuiGarrison. Write it only through the property so subscriptions stay
	/// paired.
	/// </summary>
	private GuiGarrison guiGarrison;

	/// <summary>
	/// Stored by Bind and cleared by Unbind. PlayerEmpire does its own lookup and does not use it.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepository;
}
