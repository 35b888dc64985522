/*
 * Wraps either a live garrison or a battle contender so the interface can show its name, GUID,
 * empire color, faction icon, hero and units. The garrison constructor builds the hero and unit
 * wrappers from live units. The contender constructor builds them from the contender's snapshot
 * history, giving each unit one snapshot per recorded contender snapshot. Most read-only
 * properties prefer the live Garrison and fall back to the latest snapshot. Privateer disguise
 * depends on which empire is looking. Both constructors finish by computing useGlobalLogo, which
 * GetFactionIcon then uses to choose a logo.
 */
using Cyrotor;
using static Cyrotor.Diagnostics;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiGarrison
{
	/// <summary>
	/// Texture names looked up in GetFactionIcon; the special logo replaces the other three
	/// whenever useGlobalLogo is set.
	/// </summary>
	private static readonly StaticString DefaultLogoName = new StaticString("minorFactionLogoSmall");
	private static readonly StaticString SpecialLogoName = new StaticString("minorFactionSpecialLogoSmall");
	private static readonly StaticString QuestLogoName = new StaticString("questFactionLogoSmall");
	private static readonly StaticString NavalLogoName = new StaticString("minorFactionFomoriansLogoSmall");

	private IGuiPanelHelper guiPanelHelper;

	/// <summary>
	/// Written only by SetUseGlobalLogo, which is the last step of both constructors.
	/// </summary>
	private bool useGlobalLogo;

	public Garrison Garrison { get; private set; }

	public Contender Contender { get; private set; }

	public Army Army
	{
		get
		{
			return this.Garrison as Army;
		}
	}

	public City City
	{
		get
		{
			return this.Garrison as City;
		}
	}

	/// <summary>
	/// Latest snapshot is the last list element; null when the contender has no snapshot list.
	/// </summary>
	public ContenderSnapShot ContenderSnapShot
	{
		get
		{
			if (this.Contender.ContenderSnapShots == null)
			{
				return null;
			}
			return this.Contender.ContenderSnapShots[this.Contender.ContenderSnapShots.Count - 1];
		}
	}

	/// <summary>
	/// Earliest snapshot, at index 0, as opposed to ContenderSnapShot, which reads the last one.
	/// </summary>
	public ContenderSnapShot OriginContenderSnapshot
	{
		get
		{
			if (this.Contender.ContenderSnapShots == null)
			{
				return null;
			}
			return this.Contender.ContenderSnapShots[0];
		}
	}

	public GuiHero GuiHero { get; private set; }

	public List<GuiUnit> GuiUnits { get; private set; }

	/// <summary>
	/// Falls back to 255 when there is no snapshot; IsAttacking treats group 0 as the attacking
	/// side, so the fallback never counts as attacking.
	/// </summary>
	public byte Group
	{
		get
		{
			if (this.ContenderSnapShot != null)
			{
				return this.ContenderSnapShot.Group;
			}
			return 255;
		}
	}

	public GuiEmpire GuiEmpire { get; private set; }

	public string LocalizedName
	{
		get
		{
			if (this.Garrison != null)
			{
				return this.Garrison.LocalizedName;
			}
			if (this.ContenderSnapShot != null)
			{
				return this.ContenderSnapShot.LocalizedName;
			}
			return string.Empty;
		}
	}

	public GameEntityGUID GUID
	{
		get
		{
			if (this.Garrison != null)
			{
				return this.Garrison.GUID;
			}
			if (this.ContenderSnapShot != null)
			{
				return this.ContenderSnapShot.ContenderGUID;
			}
			return GameEntityGUID.Zero;
		}
	}

	public bool CanTakePartInBattle
	{
		get
		{
			return this.Contender.CanTakePartInBattle;
		}
	}

	public bool HasActionPointsLeft
	{
		get
		{
			Garrison garrison = this.TryGetGarrison();
			if (garrison == null)
			{
				return false;
			}
			// Remaining points are maximum minus spent, so a maximum of 3 with 3 spent gives 0 and
			// the result is false.
			float remainingActionPoints = garrison.GetPropertyValue(SimulationProperties.MaximumNumberOfActionPoints) - garrison.GetPropertyValue(SimulationProperties.ActionPointsSpent);
			return remainingActionPoints > 0f;
		}
	}

	public bool HasRetreated
	{
		get
		{
			return this.Contender != null && this.Contender.IsRetreating;
		}
	}

	public bool IsAttacking
	{
		get
		{
			return this.Group == 0;
		}
	}

	public bool IsMainContender
	{
		get
		{
			return this.Contender != null && this.Contender.IsMainContender;
		}
	}

	public bool IsTakingPartInBattle
	{
		get
		{
			return this.Contender != null && this.Contender.IsTakingPartInBattle;
		}
	}

	public int ReinforcementRanking
	{
		get
		{
			if (this.Contender != null)
			{
				return this.Contender.ReinforcementRanking;
			}
			return -1;
		}
	}

	/// <summary>
	/// Returns true when GuiUnits is empty; a hero stored in GuiHero rather than GuiUnits is not
	/// checked.
	/// </summary>
	public bool AreAllUnitsDead
	{
		get
		{
			for (int i = 0; i < this.GuiUnits.Count; i++)
			{
				if (this.GuiUnits[i].Health > 0f)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Fetched once from the GUI service and cached in guiPanelHelper on first access.
	/// </summary>
	protected IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			if (this.guiPanelHelper == null)
			{
				IGuiService service = Services.GetService<IGuiService>();
				this.guiPanelHelper = service.GuiPanelHelper;
				Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}

	private bool IsPrivateers
	{
		get
		{
			// A live garrison that is not an Army yields false without consulting the snapshot.
			if (this.Garrison != null)
			{
				Army army = this.Garrison as Army;
				if (army != null)
				{
					return army.IsPrivateers;
				}
			}
			else if (this.ContenderSnapShot != null)
			{
				return this.ContenderSnapShot.IsPrivateers;
			}
			return false;
		}
	}

	public GuiGarrison(Garrison garrison)
	{
		this.Garrison = garrison;
		if (this.Garrison.Hero != null)
		{
			this.GuiHero = new GuiHero(this.Garrison.Hero, null);
		}
		this.GuiUnits = new List<GuiUnit>();
		foreach (Unit unit in this.Garrison.StandardUnits)
		{
			this.GuiUnits.Add(new GuiUnit(unit, null));
		}
		this.GuiEmpire = new GuiEmpire(this.Garrison.Empire);
		this.SetUseGlobalLogo();
	}

	public GuiGarrison(Contender contender)
	{
		int i;
		List<UnitSnapShot> unitSnapShots;
		int j;

		this.Garrison = null;
		this.Contender = contender;
		this.GuiUnits = new List<GuiUnit>();
		// For every unit in the latest snapshot, one entry is gathered from each contender
		// snapshot in order. Where a snapshot lacks that unit, Find adds the default value, so
		// every list is as long as the snapshot history.
		for (i = 0; i < this.ContenderSnapShot.UnitSnapShots.Count; i++)
		{
			unitSnapShots = new List<UnitSnapShot>();
			GameEntityGUID unitGUID = this.ContenderSnapShot.UnitSnapShots[i].UnitGUID;
			for (j = 0; j < this.Contender.ContenderSnapShots.Count; j++)
			{
				unitSnapShots.Add(this.Contender.ContenderSnapShots[j].UnitSnapShots.Find((UnitSnapShot candidateUnitSnapshot) =>
				{
					return candidateUnitSnapshot.UnitGUID == unitGUID;
				}));
			}
			// A hero becomes this garrison's GuiHero only for the main contender; other
			// contenders' heroes are listed among GuiUnits.
			if (this.ContenderSnapShot.UnitSnapShots[i].RankName == "UnitRankHero")
			{
				if (this.IsMainContender)
				{
					this.GuiHero = new GuiHero(unitSnapShots);
				}
				else
				{
					this.GuiUnits.Add(new GuiHero(unitSnapShots));
				}
			}
			else
			{
				this.GuiUnits.Add(new GuiUnit(unitSnapShots));
			}
		}
		// A negative empire index, or one past the end of game.Empires, leaves GuiEmpire unset.
		if (this.ContenderSnapShot.EmpireIndex >= 0)
		{
			IGameService gameService;
			Game game;

			gameService = Services.GetService<IGameService>();
			Diagnostics.Assert(gameService != null);
			game = (gameService.Game as Game);
			Diagnostics.Assert(game != null);
			if (this.ContenderSnapShot.EmpireIndex < game.Empires.Length)
			{
				this.GuiEmpire = new GuiEmpire(game.Empires[this.ContenderSnapShot.EmpireIndex]);
			}
		}
		this.SetUseGlobalLogo();
	}

	public Color GetEmpireColor(Empire empireLooking)
	{
		// Privateers seen by another empire take the shared privateers color instead of their
		// empire's color.
		if (this.IsSeenAsPrivateers(empireLooking))
		{
			return Game.PrivateersColor;
		}
		return this.GuiEmpire.Color;
	}

	public string GetLocalizedName(Empire empireLooking)
	{
		if (this.IsSeenAsPrivateers(empireLooking))
		{
			return AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");
		}
		return this.LocalizedName;
	}

	public string GetLocalizedNameAndFaction(Empire empireLooking, bool colored = false)
	{
		string localizedNameAndFaction = string.Empty;
		// Major empires show "Name (Faction)", or the roaming-army title when disguised; every
		// other empire shows only the name.
		if (this.GuiEmpire.Empire is MajorEmpire)
		{
			if (this.IsSeenAsPrivateers(empireLooking))
			{
				localizedNameAndFaction = AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");
			}
			else
			{
				localizedNameAndFaction = this.LocalizedName + " (" + this.GuiEmpire.GuiFaction.LocalizedName + ")";
			}
		}
		else
		{
			localizedNameAndFaction = this.LocalizedName;
		}
		if (colored)
		{
			string colorKey;
			AgeUtils.ColorToHexaKey(this.GetEmpireColor(empireLooking), out colorKey);
			// The hex color key goes before the text and "#REVERT#" after it, restoring the
			// previous color once the name ends.
			localizedNameAndFaction = colorKey + localizedNameAndFaction + "#REVERT#";
		}
		return localizedNameAndFaction;
	}

	public Texture2D GetFactionIcon(StaticString size, Empire empireLooking)
	{
		// Major empires use their own image unless disguised. The remaining cases pick minor,
		// naval or quest logos in that order, and the special logo overrides each when
		// useGlobalLogo is set.
		if (this.GuiEmpire.Empire is MajorEmpire && !this.IsSeenAsPrivateers(empireLooking))
		{
			return this.GuiEmpire.GetImageTexture(size, empireLooking);
		}
		if (this.GuiEmpire.Empire is MinorEmpire)
		{
			return AgeManager.Instance.FindDynamicTexture(this.useGlobalLogo ? GuiGarrison.SpecialLogoName : GuiGarrison.DefaultLogoName, false);
		}
		if (this.GuiEmpire.Empire is NavalEmpire)
		{
			return AgeManager.Instance.FindDynamicTexture(this.useGlobalLogo ? GuiGarrison.SpecialLogoName : GuiGarrison.NavalLogoName, false);
		}
		return AgeManager.Instance.FindDynamicTexture(this.useGlobalLogo ? GuiGarrison.SpecialLogoName : GuiGarrison.QuestLogoName, false);
	}

	/// <summary>
	/// Returns the live garrison if present; otherwise it looks up the latest snapshot's contender
	/// GUID in the entity repository. It gives null if the GUID is not found or the entity is not a
	/// Garrison.
	/// </summary>
	public Garrison TryGetGarrison()
	{
		if (this.Garrison != null)
		{
			return this.Garrison;
		}
		IGameService gameService = Services.GetService<IGameService>();
		IGameEntityRepositoryService service = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (service.TryGetValue(this.ContenderSnapShot.ContenderGUID, out gameEntity))
		{
			return gameEntity as Garrison;
		}
		return null;
	}

	/// <summary>
	/// All three conditions must hold: the army is privateers, the viewer is a different empire,
	/// and the viewer lacks the Catspaw faction trait.
	/// </summary>
	public bool IsSeenAsPrivateers(Empire empireLooking)
	{
		return this.IsPrivateers && this.GuiEmpire.Index != empireLooking.Index && !empireLooking.SimulationObject.Tags.Contains(DownloadableContent16.FactionTraitCatspaw);
	}

	/// <summary>
	/// Takes the army from the live garrison, or else from the contender's garrison. The global
	/// logo applies when that army comes from a global quest or is a mirage army.
	/// </summary>
	private void SetUseGlobalLogo()
	{
		Army army = null;
		if (this.Garrison != null)
		{
			army = (this.Garrison as Army);
		}
		else if (this.Contender != null && this.Contender.Garrison != null)
		{
			army = (this.Contender.Garrison as Army);
		}
		IGameService gameService = Services.GetService<IGameService>();
		IMiragesService service = gameService.Game.Services.GetService<IMiragesService>();
		this.useGlobalLogo = (army != null && (army.IsFromGlobalQuest || service.IsMirageArmy(army)));
	}
}
