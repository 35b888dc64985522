/*
 * Handles mouse-cursor feedback for an army on the world map. Camouflaged armies need detection
 * before they can be highlighted or selected. The tooltip shows the army's name, or a generic
 * roaming title for another empire's privateers. Highlighting adds cursor keys that describe who
 * owns the army, but only while the army is not selected. Selecting the army drops those keys and
 * switches to ArmyWorldCursor, and deselecting it while the pointer is still over it adds them
 * again. Destroying a selected target puts the previous cursor back.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class ArmyWorldCursorTarget : EntityWorldCursorTarget<WorldArmy>
{
	public ArmyWorldCursorTarget()
	{
	}
	/// <summary>
	/// Cursor key used when the army belongs to the active player's empire.
	/// </summary>
	private static readonly StaticString PlayerArmyMouseCursorKey = "PlayerArmy";

	/// <summary>
	/// Cursor key for armies of any empire that is not a MajorEmpire.
	/// </summary>
	private static readonly StaticString MinorEmpireArmyMouseCursorKey = "MinorEmpireArmy";

	/// <summary>
	/// Cursor key for privateer armies of another major empire.
	/// </summary>
	private static readonly StaticString PrivateersArmyMouseCursorKey = "PrivateersArmy";

	/// <summary>
	/// Cursor key for armies of any other major empire; a diplomatic state key can follow it.
	/// </summary>
	private static readonly StaticString OtherPlayerArmyMouseCursorKey = "OtherPlayerArmy";

	/// <summary>
	/// Added after OtherPlayerArmy when the army stands in a region whose city belongs to the
	/// army's own empire.
	/// </summary>
	private static readonly StaticString InHisEmpireLandMouseCursorKey = "InHisEmpireLand";

	/// <summary>
	/// Only camouflaged armies need detection. A missing WorldArmy or Army gives false, so no check
	/// is required.
	/// </summary>
	public override bool HighlightRequiresDetection
	{
		get
		{
			return this.WorldArmy != null && this.WorldArmy.Army != null && this.WorldArmy.Army.IsCamouflaged;
		}
	}

	/// <summary>
	/// Same rule as highlighting: selecting a camouflaged army needs detection.
	/// </summary>
	public override bool SelectionRequiresDetection
	{
		get
		{
			return this.WorldArmy != null && this.WorldArmy.Army != null && this.WorldArmy.Army.IsCamouflaged;
		}
	}

	public override StaticString TooltipClass
	{
		get
		{
			return "Army";
		}
	}

	/// <summary>
	/// Privateers owned by an empire other than the active one get the localized roaming title,
	/// which hides their name. The player's own privateers and all other armies show LocalizedName.
	/// With no army, the base content is used.
	/// </summary>
	public override string TooltipContent
	{
		get
		{
			if (this.WorldArmy != null && this.WorldArmy.Army != null)
			{
				if (this.WorldArmy.Army.IsPrivateers)
				{
					IGameService gameService = Services.GetService<IGameService>();
					Diagnostics.Assert(gameService != null);
					IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
					Diagnostics.Assert(playerControllerRepositoryService != null);
					Empire activeEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
					// Empires are compared by Index, not by reference.
					if (this.WorldArmy.Army.Empire.Index != activeEmpire.Index)
					{
						return AgeLocalizer.Instance.LocalizeString("%RoamingArmyTitle");
					}
				}
				return this.WorldArmy.Army.LocalizedName;
			}
			return base.TooltipContent;
		}
	}

	/// <summary>
	/// The Army object itself is the tooltip's data context. It is null when no world entity has
	/// been bound yet.
	/// </summary>
	public override object TooltipContext
	{
		get
		{
			if (this.WorldArmy != null)
			{
				return this.WorldArmy.Army;
			}
			return null;
		}
	}

	/// <summary>
	/// Typed view of the inherited WorldEntity. It stays null until Start finds the sibling
	/// component.
	/// </summary>
	public WorldArmy WorldArmy
	{
		get
		{
			return base.WorldEntity;
		}
	}

	/// <summary>
	/// A selected target had switched the cursor to ArmyWorldCursor, so the WorldCursor is restored
	/// before the base cleanup runs.
	/// </summary>
	protected override void OnDestroy()
	{
		if (base.Selected)
		{
			ICursorService service = Services.GetService<ICursorService>();
			service.ChangeCursorBack(typeof(WorldCursor), new object[0]);
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Keys are not added while the army is selected, because selection has already replaced the
	/// cursor. Losing the highlight always removes the added keys.
	/// </summary>
	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		if (highlighted)
		{
			if (!base.Selected)
			{
				this.AddMouseKey();
			}
		}
		else
		{
			this.RemoveMouseKeyAdded();
		}
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
	}

	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		// The base runs first. The highlight keys are then removed so they do not linger under the
		// army cursor, which receives this target and the WorldArmy as arguments.
		base.OnSelectionChanged(previouslySelected, selected);
		if (selected)
		{
			this.RemoveMouseKeyAdded();
			ICursorService service = Services.GetService<ICursorService>();
			if (service != null)
			{
				service.ChangeCursor(typeof(ArmyWorldCursor), new object[]
				{
					this,
					this.WorldArmy
				});
			}
		}
		else if (base.Highlighted)
		{
			// The army was deselected but the pointer is still over it, so the highlight keys come
			// back.
			this.AddMouseKey();
		}
	}

	/// <summary>
	/// Adds exactly one ownership key, tested in this order: own army, then non-major empire, then
	/// privateers, then another major empire. Only the last case can add more keys: the diplomatic
	/// state name, and then InHisEmpireLand. Example: a rival major army at war, standing in its
	/// own city's region, yields OtherPlayerArmy, the state name, and InHisEmpireLand. Nothing is
	/// added without a game service or army.
	/// </summary>
	private void AddMouseKey()
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && this.WorldArmy != null && this.WorldArmy.Army != null)
		{
			Diagnostics.Assert(gameService.Game != null);
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(playerControllerRepositoryService != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
			Diagnostics.Assert(this.WorldArmy.Army.Empire != null);
			Cyrotor.Unity.Game.Empire activeEmpire = playerControllerRepositoryService.ActivePlayerController.Empire;
			Cyrotor.Unity.Game.Empire armyEmpire = this.WorldArmy.Army.Empire;
			if (activeEmpire.Index == armyEmpire.Index)
			{
				this.AddMouseKey(ArmyWorldCursorTarget.PlayerArmyMouseCursorKey);
			}
			else if (!(armyEmpire is MajorEmpire))
			{
				this.AddMouseKey(ArmyWorldCursorTarget.MinorEmpireArmyMouseCursorKey);
			}
			else if (this.WorldArmy.Army.IsPrivateers)
			{
				this.AddMouseKey(ArmyWorldCursorTarget.PrivateersArmyMouseCursorKey);
			}
			else
			{
				this.AddMouseKey(ArmyWorldCursorTarget.OtherPlayerArmyMouseCursorKey);
				DepartmentOfForeignAffairs agency = activeEmpire.GetAgency<DepartmentOfForeignAffairs>();
				if (agency != null)
				{
					DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(this.WorldArmy.Army.Empire);
					if (diplomaticRelation != null)
					{
						// The state's Name is used directly as a cursor key.
						this.AddMouseKey(diplomaticRelation.State.Name);
					}
				}
				WorldPosition worldPosition = this.WorldArmy.WorldPosition;
				Game game = gameService.Game as Game;
				IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
				// A negative index means the position lies in no region, so the land check is
				// skipped.
				int regionIndex = worldPositionningService.GetRegionIndex(worldPosition);
				if (regionIndex >= 0)
				{
					Region region = game.World.Regions[regionIndex];
					// The region counts as "his land" only if it has a city owned by the army's
					// empire.
					if (region.City != null && region.City.Empire != null && region.City.Empire.Index == armyEmpire.Index)
					{
						this.AddMouseKey(ArmyWorldCursorTarget.InHisEmpireLandMouseCursorKey);
					}
				}
			}
		}
	}
}
