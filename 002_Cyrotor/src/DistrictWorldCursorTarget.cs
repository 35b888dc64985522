/*
 * Handles mouse-cursor feedback for a city district on the world map. Highlighting adds keys for
 * the district type, for whether the district is owned by the active player, and for the
 * diplomatic state when it is foreign. These keys come from public static helpers that other
 * targets reuse. Selection is allowed for the player's own districts, or for a foreign district
 * whose city garrison holds a spy in the Infiltrated state. Once selected, the target switches to
 * DistrictWorldCursor with the district and its city.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class DistrictWorldCursorTarget : EntityWorldCursorTarget<WorldDistrict>
{
	public DistrictWorldCursorTarget()
	{
	}
	/// <summary>
	/// Cursor key for districts owned by the active player's empire.
	/// </summary>
	private static readonly StaticString PlayerWorldDistrictMouseKey = "PlayerWorldDistrict";

	/// <summary>
	/// Cursor key for districts of any other empire; a diplomatic state key can follow it.
	/// </summary>
	private static readonly StaticString OtherPlayerWorldDistrictMouseKey = "OtherPlayerWorldDistrict";

	/// <summary>
	/// Districts can be highlighted even where the map is not visible.
	/// </summary>
	public override bool HighlightRequiresVisibility
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// For a Camp district the tooltip context is the city's Camp rather than the district itself.
	/// It is null before the world entity is bound.
	/// </summary>
	public override object TooltipContext
	{
		get
		{
			if (this.WorldDistrict == null)
			{
				return null;
			}
			if (this.WorldDistrict.District.Type == DistrictType.Camp)
			{
				return this.WorldDistrict.District.City.Camp;
			}
			return this.WorldDistrict.District;
		}
	}

	/// <summary>
	/// Typed view of the inherited WorldEntity. It stays null until Start finds the sibling
	/// component.
	/// </summary>
	public WorldDistrict WorldDistrict
	{
		get
		{
			return base.WorldEntity;
		}
	}

	/// <summary>
	/// Adds district keys to any cursor target standing at a position. Nothing is added if the
	/// game, the positioning service or a district at that position is missing.
	/// PointOfInterestCursorTarget calls this for the tile under a point of interest.
	/// </summary>
	public static void AddMouseCursorKeyForDistrictHighlightIFN(CursorTarget cursorTarget, WorldPosition worldPosition)
	{
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null && gameService.Game != null)
		{
			IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			if (worldPositionningService != null)
			{
				District district = worldPositionningService.GetDistrict(worldPosition);
				if (district != null)
				{
					DistrictWorldCursorTarget.AddMouseCursorKeyForDistrictHighlight(cursorTarget, district);
				}
			}
		}
	}

	/// <summary>
	/// Every call adds the type key and one ownership key. A foreign district may also add the
	/// diplomatic state name. Example: a foreign Camp district yields "Camp",
	/// OtherPlayerWorldDistrict, then the state name if a relation exists. If there is no game
	/// service, no key is added at all.
	/// </summary>
	public static void AddMouseCursorKeyForDistrictHighlight(CursorTarget cursorTarget, District district)
	{
		bool isPlayerDistrict = false;
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Diagnostics.Assert(gameService.Game != null);
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(playerControllerRepositoryService != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
			Cyrotor.Unity.Game.Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire;
			if (empire.Index == district.Empire.Index)
			{
				isPlayerDistrict = true;
			}
			// The enum value formatted through "{0}" gives its name, for example "Camp", which
			// becomes the key.
			cursorTarget.AddMouseKey(string.Format("{0}", district.Type));
			if (isPlayerDistrict)
			{
				cursorTarget.AddMouseKey(DistrictWorldCursorTarget.PlayerWorldDistrictMouseKey);
			}
			else
			{
				cursorTarget.AddMouseKey(DistrictWorldCursorTarget.OtherPlayerWorldDistrictMouseKey);
				DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
				if (departmentOfForeignAffairs != null)
				{
					DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(district.Empire);
					if (diplomaticRelation != null)
					{
						cursorTarget.AddMouseKey(diplomaticRelation.State.Name);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns true when there is no game service or the district is the player's own. A foreign
	/// district is selectable only if the intelligence agency reports a spy on its city's garrison
	/// in the Infiltrated state. A missing agency, no spy, or any other infiltration state gives
	/// false.
	/// </summary>
	public override bool ValidateSelection()
	{
		Diagnostics.Assert(this.WorldDistrict != null);
		Diagnostics.Assert(this.WorldDistrict.District != null);
		Diagnostics.Assert(this.WorldDistrict.District.Empire != null);
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService != null)
		{
			Diagnostics.Assert(gameService.Game != null);
			IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(playerControllerRepositoryService != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController != null);
			Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
			if (playerControllerRepositoryService.ActivePlayerController.Empire.Index != this.WorldDistrict.District.Empire.Index)
			{
				DepartmentOfIntelligence departmentOfIntelligence = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfIntelligence>();
				Unit spy;
				InfiltrationProcessus.InfiltrationState infiltrationState;
				if (departmentOfIntelligence != null && departmentOfIntelligence.TryGetSpyOnGarrison(this.WorldDistrict.District.City, out spy, out infiltrationState) && infiltrationState == InfiltrationProcessus.InfiltrationState.Infiltrated)
				{
					return true;
				}
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Unlike the army target, keys are added even while the district is selected. Losing the
	/// highlight removes them.
	/// </summary>
	protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
	{
		if (highlighted)
		{
			DistrictWorldCursorTarget.AddMouseCursorKeyForDistrictHighlight(this, this.WorldDistrict.District);
		}
		else
		{
			this.RemoveMouseKeyAdded();
		}
		base.OnHighlightChanged(previouslyHighlighted, highlighted);
	}

	/// <summary>
	/// Only selection changes the cursor. Deselection leaves the keys and cursor handling to the
	/// base.
	/// </summary>
	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		base.OnSelectionChanged(previouslySelected, selected);
		if (selected)
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			if (cursorService != null)
			{
				cursorService.ChangeCursor(typeof(DistrictWorldCursor), new object[]
				{
					this,
					this.WorldDistrict,
					this.WorldDistrict.District.City
				});
			}
		}
	}
}
