using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

/// <summary>
/// Cursor target for a city district. Districts can be highlighted without visibility, and
/// selection is limited to the owner or an empire with an infiltrated spy.
/// </summary>
public class DistrictWorldCursorTarget : EntityWorldCursorTarget<WorldDistrict>
{
	public DistrictWorldCursorTarget()
	{
	}
	private static readonly StaticString PlayerWorldDistrictMouseKey = "PlayerWorldDistrict";

	private static readonly StaticString OtherPlayerWorldDistrictMouseKey = "OtherPlayerWorldDistrict";

	public override bool HighlightRequiresVisibility
	{
		get
		{
			return false;
		}
	}

	public override object TooltipContext
	{
		get
		{
			// Camp districts show the city's camp in their tooltip instead of the district.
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

	public WorldDistrict WorldDistrict
	{
		get
		{
			return base.WorldEntity;
		}
	}

	/// <summary>
	/// For targets that stand on a district tile: adds the district keys only when a district
	/// exists at the position, so it can be called for any position.
	/// </summary>
	public static void AddMouseCursorKeyForDistrictHighlightIFN(CursorTarget cursorTarget, WorldPosition worldPosition)
	{
		IGameService service = Services.GetService<IGameService>();
		if (service != null && service.Game != null)
		{
			IWorldPositionningService service2 = service.Game.Services.GetService<IWorldPositionningService>();
			if (service2 != null)
			{
				District district = service2.GetDistrict(worldPosition);
				if (district != null)
				{
					DistrictWorldCursorTarget.AddMouseCursorKeyForDistrictHighlight(cursorTarget, district);
				}
			}
		}
	}

	/// <summary>
	/// Always adds the district type key first, then either the player key, or the other-player key
	/// followed by the diplomatic state if one is known. Requires district.Empire to be non-null.
	/// </summary>
	public static void AddMouseCursorKeyForDistrictHighlight(CursorTarget cursorTarget, District district)
	{
		bool flag = false;
		IGameService service = Services.GetService<IGameService>();
		if (service != null)
		{
			Diagnostics.Assert(service.Game != null);
			IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service2 != null);
			Diagnostics.Assert(service2.ActivePlayerController != null);
			Diagnostics.Assert(service2.ActivePlayerController.Empire != null);
			Cyrotor.Unity.Game.Empire empire = service2.ActivePlayerController.Empire;
			if (empire.Index == district.Empire.Index)
			{
				flag = true;
			}
			// The enum name of the district type is used as a key, so renaming an enum member
			// changes the key.
			cursorTarget.AddMouseKey(string.Format("{0}", district.Type));
			if (flag)
			{
				cursorTarget.AddMouseKey(DistrictWorldCursorTarget.PlayerWorldDistrictMouseKey);
			}
			else
			{
				cursorTarget.AddMouseKey(DistrictWorldCursorTarget.OtherPlayerWorldDistrictMouseKey);
				DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
				if (agency != null)
				{
					DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(district.Empire);
					if (diplomaticRelation != null)
					{
						cursorTarget.AddMouseKey(diplomaticRelation.State.Name);
					}
				}
			}
		}
	}

	/// <summary>
	/// The owner can always select. Another empire can select only while one of its spies is fully
	/// infiltrated in the district's city garrison; any other infiltration state is refused.
	/// Without a game service, selection is allowed.
	/// </summary>
	public override bool ValidateSelection()
	{
		Diagnostics.Assert(this.WorldDistrict != null);
		Diagnostics.Assert(this.WorldDistrict.District != null);
		Diagnostics.Assert(this.WorldDistrict.District.Empire != null);
		IGameService service = Services.GetService<IGameService>();
		if (service != null)
		{
			Diagnostics.Assert(service.Game != null);
			IPlayerControllerRepositoryService service2 = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			Diagnostics.Assert(service2 != null);
			Diagnostics.Assert(service2.ActivePlayerController != null);
			Diagnostics.Assert(service2.ActivePlayerController.Empire != null);
			if (service2.ActivePlayerController.Empire.Index != this.WorldDistrict.District.Empire.Index)
			{
				DepartmentOfIntelligence agency = service2.ActivePlayerController.Empire.GetAgency<DepartmentOfIntelligence>();
				Unit unit;
				InfiltrationProcessus.InfiltrationState infiltrationState;
				if (agency != null && agency.TryGetSpyOnGarrison(this.WorldDistrict.District.City, out unit, out infiltrationState) && infiltrationState == InfiltrationProcessus.InfiltrationState.Infiltrated)
				{
					return true;
				}
				return false;
			}
		}
		return true;
	}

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
	/// Opens the district cursor with the target, the world district and its city, in that argument
	/// order.
	/// </summary>
	protected override void OnSelectionChanged(bool previouslySelected, bool selected)
	{
		base.OnSelectionChanged(previouslySelected, selected);
		if (selected)
		{
			ICursorService service = Services.GetService<ICursorService>();
			if (service != null)
			{
				service.ChangeCursor(typeof(DistrictWorldCursor), new object[]
				{
					this,
					this.WorldDistrict,
					this.WorldDistrict.District.City
				});
			}
		}
	}
}
