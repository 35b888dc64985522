using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// One army of the army list: its name, its units, its hero and the movement it has left. The army
/// that the player chose is shared by every line (CurrentArmy); a click selects the line, a double
/// click validates it. The panel may then disable the lines of armies that can't take part in what
/// is asked (a transfer of units, a hero's assignment), each with the reason as its tooltip.
/// </summary>
public class ArmyLine : SortedLine
{
	public static Army CurrentArmy;

	public AgeControlToggle SelectionToggle;

	public AgePrimitiveLabel ArmyNameLabel;

	public AgePrimitiveLabel UnitsLabel;

	public AgePrimitiveLabel MovementLabel;

	public HeroCard HeroCard;

	private ArmyListPanel parent;

	private GuiHero guiHero;

	public Army Army { get; private set; }

	public Empire Empire { get; private set; }

	public bool ReadOnly { get; set; }

	public string ArmyName
	{
		get
		{
			return (this.Army != null) ? this.Army.LocalizedName : ArmyListPanel.LastSortString;
		}
	}

	public int ArmySize
	{
		get
		{
			return (this.Army != null) ? this.Army.CurrentUnitSlot : 0;
		}
	}

	public float ArmyMovement
	{
		get
		{
			return (this.Army != null) ? this.Army.GetPropertyValue(SimulationProperties.Movement) : 0f;
		}
	}

	/// <summary>
	/// The hero's name; the armies without a hero sort after the others.
	/// </summary>
	public string ArmyHero
	{
		get
		{
			if (this.guiHero != null)
			{
				return this.guiHero.Title;
			}
			return ArmyListPanel.LastSortString;
		}
	}

	public void Bind(Army army, ArmyListPanel parent, Empire empire)
	{
		if (this.Army != null)
		{
			this.Unbind();
		}
		this.Army = army;
		this.parent = parent;
		this.Empire = empire;
		if (this.Army != null)
		{
			this.Army.StandardUnitCollectionChange += this.Army_StandardUnitCollectionChange;
			this.guiHero = (this.Army.Hero != null) ? new GuiHero(this.Army.Hero, null) : null;
			if (this.HeroCard != null)
			{
				this.HeroCard.Bind(this.guiHero, this.Empire, base.gameObject);
			}
		}
	}

	public void Unbind()
	{
		if (this.Army != null)
		{
			this.Army.StandardUnitCollectionChange -= this.Army_StandardUnitCollectionChange;
		}
		if (this.HeroCard != null)
		{
			this.HeroCard.Unbind();
		}
		this.guiHero = null;
		this.Army = null;
		this.parent = null;
		this.Empire = null;
	}

	/// <summary>
	/// Enables the line again (the Disable* calls that follow only ever disable it) and shows the
	/// army.
	/// </summary>
	public void RefreshContent()
	{
		this.SetEnabled(true, string.Empty);
		if (this.Army == null)
		{
			return;
		}
		if (this.ArmyNameLabel != null)
		{
			this.ArmyNameLabel.Text = this.ArmyName;
		}
		if (this.UnitsLabel != null)
		{
			this.UnitsLabel.Text = GuiFormater.FormatGui(this.Army.CurrentUnitSlot) + "/" + GuiFormater.FormatGui(this.Army.MaximumUnitSlot);
			this.UnitsLabel.TintColor = Color.white;
		}
		if (this.MovementLabel != null)
		{
			this.MovementLabel.Text = GuiFormater.FormatGui(this.ArmyMovement, false, false, false, 1) + "/" + GuiFormater.FormatGui(this.Army.GetPropertyValue(SimulationProperties.MaximumMovement), false, false, false, 1);
		}
		if (this.HeroCard != null)
		{
			this.HeroCard.RefreshContent(false);
			this.HeroCard.AgeTransform.Enable = !this.ReadOnly;
		}
	}

	public void DisableIfHasCatspaw()
	{
		if (this.Army.HasCatspaw)
		{
			this.SetEnabled(false, "%ArmyIsCatspawDescription");
		}
	}

	public void DisableIfNoSlotLeft()
	{
		if (this.Army.CurrentUnitSlot >= this.Army.MaximumUnitSlot)
		{
			this.SetEnabled(false, "%ArmyCapacityExceededDescription");
			if (this.UnitsLabel != null)
			{
				this.UnitsLabel.TintColor = Color.red;
			}
		}
	}

	public void DisableIfLockedHeroAssigned()
	{
		int turns = DepartmentOfEducation.LockedRemainingTurns(this.Army.Hero);
		if (turns > 0)
		{
			this.SetEnabled(false, AgeLocalizer.Instance.LocalizeString("%HeroAssignmentLockedTurnsDescription").Replace("$NumberOfTurns", turns.ToString()));
		}
	}

	public void DisableIfDoesNotAcceptHeroAssignments()
	{
		Garrison.IsAcceptingHeroAssignmentReasonsEnum reason;
		if (!this.Army.IsAcceptingHeroAssignments(out reason))
		{
			this.SetEnabled(false, "%HeroAssignImpossible" + reason.ToString() + "Description");
		}
	}

	public void DisableIfGarrisonIsInEncounter()
	{
		if (this.Army.IsInEncounter)
		{
			this.SetEnabled(false, "%ArmyLockedInBattleDescription");
		}
	}

	/// <summary>
	/// An army that stands in a district of a city under siege is held in with it.
	/// </summary>
	public void DisableIfArmyisBeingBesieged()
	{
		IGameService gameService = Services.GetService<IGameService>();
		IWorldPositionningService worldPositionningService = (gameService != null && gameService.Game != null) ? gameService.Game.Services.GetService<IWorldPositionningService>() : null;
		if (worldPositionningService == null)
		{
			return;
		}
		District district = worldPositionningService.GetDistrict(this.Army.WorldPosition);
		if (district != null && district.City != null && DepartmentOfEducation.CheckGarrisonAgainstSiege(this.Army.Hero, district.City))
		{
			this.SetEnabled(false, "%HeroAssignImpossibleSiege");
		}
	}

	protected virtual void OnDestroy()
	{
		this.Unbind();
	}

	private void SetEnabled(bool enabled, string tooltip)
	{
		AgeTransform ageTransform = this.AgeTransform;
		if (ageTransform == null)
		{
			return;
		}
		ageTransform.Enable = enabled;
		ageTransform.StopSearchingForTooltips = !enabled;
		if (ageTransform.AgeTooltip != null)
		{
			ageTransform.AgeTooltip.Content = tooltip;
		}
	}

	private void Army_StandardUnitCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.RefreshContent();
	}

	private void OnSwitchLine(GameObject obj)
	{
		ArmyLine.CurrentArmy = this.Army;
		if (this.SelectionToggle != null)
		{
			this.SelectionToggle.State = true;
		}
		if (this.parent != null)
		{
			this.parent.OnToggleLine();
		}
	}

	private void OnToggleLineCB(GameObject obj)
	{
		this.OnSwitchLine(obj);
	}

	private void OnDoubleClickLineCB(GameObject obj)
	{
		ArmyLine.CurrentArmy = this.Army;
		if (this.SelectionToggle != null)
		{
			this.SelectionToggle.State = true;
		}
		if (this.parent != null)
		{
			this.parent.OnDoubleClickLine();
		}
	}
}
