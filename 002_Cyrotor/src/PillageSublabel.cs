/*
 * Draws the pillage state of one point of interest: a turn countdown once it has been pillaged, or
 * ring sectors showing its remaining pillage defense while an army is pillaging it. Bind only
 * stores the point of interest, and RefreshContent reads everything from the game services on each
 * call, so a point must be bound before a refresh draws anything. The resolved pillaging army is
 * cached across refreshes and dropped with the binding. The same tooltip text is written to the
 * whole label and to the duration group.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PillageSublabel : MonoBehaviour
{
	public PointOfInterest PointOfInterest { get; private set; }
	public AgeTransform AgeTransform;

	public AgePrimitiveImage PillagingIcon;
	public AgePrimitiveImage PillagedIcon;
	public AgePrimitiveSector PillagingDefense;
	public AgePrimitiveSector PillagingOffense;
	public AgePrimitiveSector PillagingIncrement;
	public AgeTransform PillagedDurationGroup;
	public AgePrimitiveLabel PillagedDurationLabel;

	public AgePrimitiveArc CoverCircle;

	public Vector2 WantedPosition;

	public Color UnknownPillagerColor = new Color(178, 178, 178);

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

	public float LeftOffset
	{
		get
		{
			return this.Width * 0.5f;
		}
	}

	/// <summary>
	/// Army resolved from the point's ArmyPillaging GUID; it is looked up again only when it is
	/// null or its GUID no longer matches.
	/// </summary>
	private Army pillagingArmy;

	private string tooltip = string.Empty;

	public void Bind(PointOfInterest pointOfInterest, IGuiService guiService)
	{
		// Rebinding the same point keeps the cached army, while a different point clears it first.
		if (this.PointOfInterest != null && this.PointOfInterest != pointOfInterest)
		{
			this.Unbind();
		}
		this.PointOfInterest = pointOfInterest;
	}

	public void Unbind()
	{
		this.PointOfInterest = null;
		this.pillagingArmy = null;
	}

	public void RefreshContent()
	{
		if (this.PointOfInterest == null)
		{
			return;
		}

		IGameService service = Services.GetService<IGameService>();
		IGameEntityRepositoryService repositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
		IPlayerControllerRepositoryService playerControllerRepository = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
		IVisibilityService visibilityService = service.Game.Services.GetService<IVisibilityService>();

		var pillaging = this.PointOfInterest.ArmyPillaging.IsValid;
		this.PillagingIcon.AgeTransform.Visible = pillaging;
		this.PillagingDefense.AgeTransform.Visible = pillaging;
		this.PillagingOffense.AgeTransform.Visible = pillaging;
		this.PillagingIncrement.AgeTransform.Visible = pillaging;

		var pillaged = this.PointOfInterest.SimulationObject.Tags.Contains(DepartmentOfDefense.PillageStatusDescriptor);
		this.PillagedIcon.AgeTransform.Visible = pillaged;
		this.PillagedDurationGroup.Visible = pillaged;

		// White is used when the region has no city or the city has no empire.
		Color empireColor = UnityEngine.Color.white;
		if (this.PointOfInterest.Region != null && this.PointOfInterest.Region.City != null && this.PointOfInterest.Region.City.Empire != null)
		{
			empireColor = this.PointOfInterest.Region.City.Empire.Color;
		}

		this.CoverCircle.TintColor = empireColor;

		IGameEntity v;
		if (this.pillagingArmy == null || pillagingArmy.GUID != this.PointOfInterest.ArmyPillaging)
		{
			this.pillagingArmy = null;
			// If the lookup fails or the entity is not an Army, the army stays null and the
			// offense tints keep their previous colour.
			if (repositoryService.TryGetValue(this.PointOfInterest.ArmyPillaging, out v))
			{
				this.pillagingArmy = v as Army;
			}
		}

		if (pillaged)
		{
			float maxPillageCooldown = this.PointOfInterest.GetPropertyValue(SimulationProperties.MaximumPillageCooldown);
			float pillageCooldown = this.PointOfInterest.GetPropertyValue(SimulationProperties.PillageCooldown);
			// Remaining turns are the maximum cooldown minus the current one; for example 5 and 2
			// give 3 turns shown.
			int turns = Mathf.RoundToInt(maxPillageCooldown - pillageCooldown);
			this.PillagedDurationLabel.Text = AgeLocalizer.Instance.LocalizeString("%TurnNumberFormat").Replace("$NumberOfTurns", turns.ToString());
			this.tooltip = AgeLocalizer.Instance.LocalizeString("%PointOfInterestLabelPillagedStatusDescription").Replace("$Value", this.PillagedDurationLabel.Text);
		}
		else if (pillaging)
		{
			var pillageDefense = this.PointOfInterest.GetPropertyValue(SimulationProperties.PillageDefense);
			var maximumPillageDefense = this.PointOfInterest.GetPropertyValue(SimulationProperties.MaximumPillageDefense);
			// Guards the divisions below, treating a zero maximum as 1.
			if (maximumPillageDefense == 0f)
			{
				maximumPillageDefense = 1f;
			}

			// Both start at the current defense; only the end is lowered by the army's pillage
			// power, giving the defense left once that power is subtracted.
			var pillageEnd = pillageDefense;
			var pillageStart = pillageDefense;
			if (this.pillagingArmy != null)
			{
				pillageEnd -= this.pillagingArmy.GetPropertyValue(SimulationProperties.PillagePower);

				Empire home = playerControllerRepository.ActivePlayerController.Empire as Empire;
				if (this.pillagingArmy.Empire.Index != home.Index)
				{
					// A foreign pillager is drawn in the grey unknown colour when it is privateers
					// or its position is not visible to the active player's empire; otherwise it
					// uses its empire colour as seen by that empire.
					if (this.pillagingArmy.IsPrivateers || !visibilityService.IsWorldPositionVisibleFor(this.pillagingArmy.WorldPosition, home))
					{
						this.PillagingOffense.TintColor = this.UnknownPillagerColor;
					}
					else
					{
						this.PillagingOffense.TintColor = this.pillagingArmy.GetEmpireColor(home);
					}
				}
				else
				{
					this.PillagingOffense.TintColor = this.pillagingArmy.GetEmpireColor(home);
				}
				this.PillagingIncrement.TintColor = this.PillagingOffense.TintColor;
			}

			this.tooltip = "%PointOfInterestLabelPillagingStatusDescription";
			// Angles grow with the fraction of defense lost: with defense 30 of 120 and pillage
			// power 20, the offense ends at 270 degrees, and the increment's max angle and the
			// defense's min angle run from 270 to round((1 - 10/120) * 360) = 330.
			this.PillagingOffense.MaxAngle = Mathf.Round((1.0f - Mathf.Clamp(pillageDefense / maximumPillageDefense, 0.0f, 1.0f)) * 360);
			this.PillagingIncrement.MinAngle = Mathf.Round((1.0f - Mathf.Clamp(pillageStart / maximumPillageDefense, 0.0f, 1.0f)) * 360);

			AgeModifierSector modifier = this.PillagingIncrement.GetComponent<AgeModifierSector>();
			modifier.StartMaxAngle = this.PillagingIncrement.MinAngle;
			modifier.EndMaxAngle = Mathf.Round((1.0f - Mathf.Clamp(pillageEnd / maximumPillageDefense, 0.0f, 1.0f)) * 360);

			this.PillagingDefense.TintColor = empireColor;
			modifier = this.PillagingDefense.GetComponent<AgeModifierSector>();
			modifier.StartMinAngle = this.PillagingIncrement.MinAngle;
			modifier.EndMinAngle = Mathf.Round((1.0f - Mathf.Clamp(pillageEnd / maximumPillageDefense, 0.0f, 1.0f)) * 360);
		}

		if (this.AgeTransform.AgeTooltip != null)
		{
			this.AgeTransform.AgeTooltip.Content = this.tooltip;
		}
		if (this.PillagedDurationGroup.AgeTooltip != null)
		{
			this.PillagedDurationGroup.AgeTooltip.Content = this.tooltip;
		}
	}
}
