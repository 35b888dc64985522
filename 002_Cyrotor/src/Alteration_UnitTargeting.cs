/*
 * Draws a unit's battle targeting as up to two arrows, a primary and a secondary, and reports the
 * height difference to its target through an altitude stat event. HandleEvent reacts to display,
 * hide, change and fade events, but passes on all of them for units whose empire is not the active
 * player's unless the enemy-targeting preference is on. SetTargetingIntention decides where each
 * arrow starts and ends, RefreshTargetingIntentionFeedback places and colors one arrow, and
 * SetVisible and SetTargetingFeedbackVisibility show or collapse them. OnAlterationAdded must run
 * first, since it finds the WorldBattleUnit and builds both arrows that every later call uses.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using System;

public class Alteration_UnitTargeting : Alteration
{
	#region Subclasses...
	/// <summary>
	/// Per-arrow state: the instantiated arrow object, its renderer, the intention it currently
	/// draws and whether it is shown.
	/// </summary>
	public class TargetingIntentionFeedbackData
	{
		public TargetingIntentionFeedbackData(GameObject targetingGameObject)
		{
			this.LineRenderer = targetingGameObject.GetComponent<BattleArrowRenderer>();
			if (this.LineRenderer == null)
			{
				Diagnostics.LogError("In the prefab %1 there is no component of type %2.", ArrowPrefabName, "BattleArrowRenderer");
			}
			// The prefab's alphas are captured once so fades always scale from them instead of
			// compounding; e.g. a default alpha of 0.8 faded by 0.5 gives 0.4, and a later fade of
			// 1 restores 0.8.
			this.LineRendererDefaultStartAlpha = this.LineRenderer.StartColor.a;
			this.LineRendererDefaultEndAlpha = this.LineRenderer.EndColor.a;

			this.TargetingGameObject = targetingGameObject;
			this.TargetingIntention = null;
		}

		/// <summary>
		/// Tracks this arrow's own shown state, which can lag behind the alteration's isVisible
		/// until the next refresh.
		/// </summary>
		public bool IsVisible { get; set; }
		public BattleArrowRenderer LineRenderer { get; private set; }
		public float LineRendererDefaultStartAlpha { get; private set; }
		public float LineRendererDefaultEndAlpha { get; private set; }
		public GameObject TargetingGameObject { get; private set; }
		/// <summary>
		/// Cleared when the arrow is hidden, so a hidden arrow keeps no intention.
		/// </summary>
		public UnitTargetingIntention TargetingIntention { get; set; }
	}

	public enum TargetingType
	{
		Position,
		Ally,
		Enemy
	}
	#endregion

	public Alteration_UnitTargeting()
	{
	}

	#region Fields.
	/// <summary>
	/// Resources paths for the primary and secondary arrow prefabs, loaded in OnAlterationAdded.
	/// </summary>
	public static string ArrowPrefabName = "Prefabs/Armies/WorldUnit_Targeting";
	public static string SecondaryArrowPrefabName = "Prefabs/Armies/WorldUnit_TargetingSecondary";
	#endregion

	#region Implementation code.
	#region Readonly fields.
	private readonly Cyrotor.StaticString name = new Cyrotor.StaticString("Alteration_UnitTargeting");
	#endregion

	#region Private fields
	/// <summary>
	/// Overall visibility requested by display and hide events; both arrows and the altitude event
	/// follow it.
	/// </summary>
	private bool isVisible = false;
	private TargetingIntentionFeedbackData targetingIntentionFeedbackData;
	private TargetingIntentionFeedbackData secondaryTargetingIntentionFeedbackData;
	/// <summary>
	/// Start altitude minus target altitude, as last computed by
	/// ComputeAltitudeDifferenceWithTarget.
	/// </summary>
	private float altitudeDifferenceWithTarget;
	#endregion

	#region Public properties
	public override Cyrotor.StaticString Name
	{
		get { return this.name; }
	}

	public UnitTargetingIntention TargetingIntention { get; private set; }

	public UnitTargetingIntention SecondaryTargetingIntention{ get;private set; }

	/// <summary>
	/// Written by each arrow refresh, so after SetTargetingIntention it reflects the secondary
	/// arrow when a secondary intention exists.
	/// </summary>
	public TargetingType CurrentTargetingType { get; private set; }

	public WorldBattleUnit WorldBattleUnit { get; private set; }		
	#endregion

	#region Public methods.
	/// <summary>
	/// Resets the intentions and visibility, then instantiates both arrows under the unit; an arrow
	/// whose prefab is missing leaves its feedback data null.
	/// </summary>
	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();
		this.WorldBattleUnit = gameObject.GetComponent<WorldBattleUnit>();
		Diagnostics.Assert(this.WorldBattleUnit != null);
		this.TargetingIntention = null;
		this.SecondaryTargetingIntention = null;
		this.isVisible = false;

		BuildTargetingIntentionFeedback(ArrowPrefabName, out this.targetingIntentionFeedbackData);
		BuildTargetingIntentionFeedback(SecondaryArrowPrefabName, out this.secondaryTargetingIntentionFeedbackData);
	}

	/// <summary>
	/// Every branch returns Pass, so other alterations still receive these events.
	/// </summary>
	public override Alteration.Response HandleEvent(Cyrotor.StaticString eventName, params object[] parameters)
	{
		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null, "Game service should not be 'null'.");

		IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

		// Units of other empires are ignored unless the enemy-targeting preference is set.
		if ((this.WorldBattleUnit.EncounterUnit.Contender.Empire != playerControllerRepositoryService.ActivePlayerController.Empire) && !GameManager.Preferences.DisplayEnemyTargeting)
		{
			return Response.Pass;
		}

		if (eventName == Events.DisplayUnitTargeting)
		{
			// The intention is fetched again on each display, because hiding an arrow clears the
			// intention it held.
			UnitTargetingIntention targetingIntention = this.WorldBattleUnit.EncounterUnit.Contender.GetTargetingInstructionByUnit(this.WorldBattleUnit.Unit.GUID);
			if (targetingIntention != null)
			{
				SetTargetingIntention(targetingIntention);
			}

			SetVisible(true);
		}
		else if (eventName == Events.HideUnitTargeting)
		{
			SetVisible(false);
		}
		else if (eventName == Events.UnitTargetingChanged)
		{
			UnitTargetingIntention pUnitTargetingIntention = null;
			// A missing or wrongly typed first parameter leaves the intention null, which clears
			// both arrows.
			if (parameters.Length >= 1 && parameters[0] != null && parameters[0] is UnitTargetingIntention)
			{
				pUnitTargetingIntention = parameters[0] as UnitTargetingIntention;
			}

			// While hidden, changes are dropped; the next display event fetches the current
			// intention instead.
			if (this.isVisible)
			{
				SetTargetingIntention(pUnitTargetingIntention);
			}
		}
		else if (eventName == Events.UnitTargetingFade)
		{
			if (parameters.Length < 1)
			{
				return Response.Pass;
			}

			// The fade value multiplies each arrow's default alphas, so 0 hides the arrows by
			// transparency and 1 restores them.
			float fadeValue = (float)parameters[0];
			RefreshTargetingIntentionFeedbackFade(fadeValue, this.targetingIntentionFeedbackData);
			RefreshTargetingIntentionFeedbackFade(fadeValue, this.secondaryTargetingIntentionFeedbackData);
		}
		return Response.Pass;
	}
	#endregion

	#region Private methods.
	/// <summary>
	/// Loads the prefab, instantiates it and wraps it in new feedback data; on a missing prefab it
	/// logs an error and outputs null.
	/// </summary>
	private void BuildTargetingIntentionFeedback(string prefabName, out TargetingIntentionFeedbackData feedbackData)
	{
		feedbackData = null;

		UnityEngine.Object resource = UnityEngine.Resources.Load(prefabName);
		if (resource != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(resource) as GameObject;
			Cyrotor.Diagnostics.Assert(gameObject != null);

			Transform gameObjectTransform = gameObject.transform;
			// Parenting to the unit lets the arrow object follow and be destroyed with it.
			gameObjectTransform.parent = this.WorldBattleUnit.transform;
			feedbackData = new TargetingIntentionFeedbackData(gameObject);
		}
		else
		{
			Diagnostics.LogError("There is no prefab named %1 in the solution.", prefabName);
		}
	}

	/// <summary>
	/// Measures the terrain altitude under both positions using their 2D absolute world positions.
	/// </summary>
	private void ComputeAltitudeDifferenceWithTarget(WorldPosition startPosition, WorldPosition targetPosition)
	{
		Vector3 worldPositionStart = positionService.GetAbsoluteWorldPosition2D(startPosition);
		Vector3 worldPositionEnd = positionService.GetAbsoluteWorldPosition2D(targetPosition);

		float altitudeWorldPositionStart = positionService.GetAltitudeFromAbsoluteWorldPosition(worldPositionStart);
		float altitudeWorldPositionEnd = positionService.GetAltitudeFromAbsoluteWorldPosition(worldPositionEnd);
		// Positive when the start is higher; e.g. a start altitude of 3 and a target altitude of 1
		// give 2.
		float altitude = altitudeWorldPositionStart - altitudeWorldPositionEnd;

		this.altitudeDifferenceWithTarget = altitude;
	}

	/// <summary>
	/// Sends the stored altitude difference with a true flag while visible, and only a false flag
	/// when hidden.
	/// </summary>
	private void RefreshAltitudeStatusVisibility()
	{
		if (isVisible)
		{
			WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, true, this.altitudeDifferenceWithTarget);
		}
		else
		{
			WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
		}
	}

	/// <summary>
	/// Only the alpha channels change; the RGB values set by the last refresh are kept.
	/// </summary>
	private void RefreshTargetingIntentionFeedbackFade(float fadeValue, TargetingIntentionFeedbackData feedbackData)
	{
		if (feedbackData.LineRenderer != null)
		{
			Color startColor = feedbackData.LineRenderer.StartColor;
			Color endColor = feedbackData.LineRenderer.EndColor;
			startColor.a = feedbackData.LineRendererDefaultStartAlpha * fadeValue;
			endColor.a = feedbackData.LineRendererDefaultEndAlpha * fadeValue;
			feedbackData.LineRenderer.StartColor = startColor;
			feedbackData.LineRenderer.EndColor = endColor;
		}
	}

	/// <summary>
	/// Places one arrow from startPosition to its target, colors it by target type and brings its
	/// visibility in line with isVisible.
	/// </summary>
	private void RefreshTargetingIntentionFeedback(WorldPosition startPosition, UnitTargetingIntention targetingIntention, TargetingIntentionFeedbackData feedbackData, float colorMultiplier = 1)
	{
		feedbackData.TargetingIntention = targetingIntention;
		// A null intention collapses the arrow and ends the refresh, leaving CurrentTargetingType
		// unchanged.
		if (feedbackData.TargetingIntention == null)
		{
			SetTargetingFeedbackVisibility(false, feedbackData);
			return;
		}

		WorldPosition targetPosition = targetingIntention.TargetPosition;

		// Unit targets are looked up by GUID across every contender, so the arrow points at the
		// unit's live position; if no unit matches, the stored target position and the previous
		// targeting type are kept.
		if (targetingIntention.TargetingOnUnit)
		{
			GameEntityGUID targetUnitGuid = targetingIntention.TargetUnitGUID;

			for (int j = 0; j < this.WorldBattleUnit.WorldEncounter.WorldContenders.Count; j++)
			{
				bool found = false;

				WorldContender contender = this.WorldBattleUnit.WorldEncounter.WorldContenders[j];
				for (int k = 0; k < contender.WorldBattleUnits.Count; k++)
				{
					if (contender.WorldBattleUnits[k].Unit.GUID == targetUnitGuid)
					{
						// The live position replaces the stored one only when it is valid and
						// differs.
						if (contender.WorldBattleUnits[k].WorldPosition.IsValid && contender.WorldBattleUnits[k].WorldPosition != targetPosition)
						{
							targetPosition = contender.WorldBattleUnits[k].WorldPosition;
						}

						// Same empire as this unit's contender counts as an ally, any other empire
						// as an enemy.
						if (contender.Contender.Empire == this.WorldBattleUnit.EncounterUnit.Contender.Empire)
						{
							this.CurrentTargetingType = TargetingType.Ally;
						}
						else
						{
							this.CurrentTargetingType = TargetingType.Enemy;
						}

						found = true;
						break;
					}
				}

				if (found)
				{
					break;
				}
			}
		}
		else
		{
			CurrentTargetingType = TargetingType.Position;
			targetPosition = targetingIntention.TargetPosition;
		}

		if (feedbackData.LineRenderer != null)
		{
			// set up the arrow position and colors
			Vector3 position = Vector3.up * 0.1f;

			// Both ends are raised 0.1 units above the 3D ground position.
			feedbackData.LineRenderer.StartPos = positionService.Get3DPosition(startPosition) + position;
			feedbackData.LineRenderer.EndPos = positionService.Get3DPosition(targetPosition) + position;

			Color startToColor = feedbackData.LineRenderer.StartColor;
			Color endToColor = feedbackData.LineRenderer.EndColor;

			// White marks a position target, green an ally and orange-red an enemy; the existing
			// alphas are kept so fades survive recoloring.
			if (this.CurrentTargetingType == TargetingType.Position)
			{
				startToColor = new Color(1f, 1f, 1f, startToColor.a);
				endToColor = new Color(1f, 1f, 1f, endToColor.a);
			}
			else if (this.CurrentTargetingType == TargetingType.Ally)
			{
				startToColor = new Color(.2f, 1, .4f, startToColor.a);
				endToColor = new Color(.2f, 1, .4f, endToColor.a);
			}
			else
			{
				startToColor = new Color(1, .2f, 0, startToColor.a);
				endToColor = new Color(1, .2f, 0, endToColor.a);
			}

			// Multiplying a Color by a float also scales alpha, so alpha is saved and restored;
			// e.g. the secondary arrow's 0.65 turns enemy (1, 0.2, 0) into (0.65, 0.13, 0) with
			// unchanged alpha.
			float savedAlphaStart = startToColor.a;
			float savedAlphaEnd = endToColor.a;
			startToColor *= colorMultiplier;
			endToColor *= colorMultiplier;
			startToColor.a = savedAlphaStart;
			endToColor.a = savedAlphaEnd;

			feedbackData.LineRenderer.StartColor = startToColor;
			feedbackData.LineRenderer.EndColor = endToColor;
		}

		// Visibility is set only on a mismatch, so an arrow already in the requested state is not
		// collapsed or reactivated.
		if (feedbackData.IsVisible != this.isVisible)
		{
			SetTargetingFeedbackVisibility(this.isVisible, feedbackData);
		}
	}

	/// <summary>
	/// Acts only on a real change: it updates the altitude event and applies the new visibility to
	/// both arrows.
	/// </summary>
	private void SetVisible(bool visible)
	{
		if (this.isVisible != visible)
		{
			this.isVisible = visible;
			RefreshAltitudeStatusVisibility();
			SetTargetingFeedbackVisibility(this.isVisible, this.targetingIntentionFeedbackData);
			SetTargetingFeedbackVisibility(this.isVisible, this.secondaryTargetingIntentionFeedbackData);
		}
	}

	/// <summary>
	/// An arrow with no intention can only be hidden: if it is shown it is forced hidden, otherwise
	/// nothing happens.
	/// </summary>
	private void SetTargetingFeedbackVisibility(bool visible, TargetingIntentionFeedbackData feedbackData)
	{
		if (feedbackData.TargetingIntention == null)
		{
			if (feedbackData.IsVisible)
			{
				visible = false;
			}
			else 
			{
				return;
			}
		}

		if (!visible)
		{
			// Hiding collapses the arrow to its start point and lets the renderer deactivate its
			// object when its animation ends; the intention is dropped too.
			feedbackData.LineRenderer.AutoDeactivateGameObjectAtEndOfAnimation = true;
			feedbackData.LineRenderer.EndPos = feedbackData.LineRenderer.StartPos;
			feedbackData.TargetingIntention = null;
		}
		else
		{
			// Showing cancels any pending deactivation from an earlier hide.
			feedbackData.LineRenderer.AutoDeactivateGameObjectAtEndOfAnimation = false;
		}

		feedbackData.IsVisible = visible;
	}

	/// <summary>
	/// Takes the primary intention and its SecondaryIntention, then derives each arrow's start
	/// point and the pair of positions used for the altitude difference.
	/// </summary>
	private void SetTargetingIntention(UnitTargetingIntention targetingIntention)
	{
		this.TargetingIntention = targetingIntention;
		if (TargetingIntention != null)
		{
			this.SecondaryTargetingIntention = TargetingIntention.SecondaryIntention;
		}
		else
		{
			this.SecondaryTargetingIntention = null;
			// A null intention turns the altitude event off straight away.
			WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
		}

		WorldPosition startPosition = this.WorldBattleUnit.WorldPosition;
		WorldPosition targetPosition = this.WorldBattleUnit.WorldPosition;
		bool sendAltitude = false;

		// Primary arrow start: the unit's position, or, when the primary targets a unit and a
		// secondary exists, the secondary's target position.
		WorldPosition intrenalTargetPosition = this.WorldBattleUnit.WorldPosition;
		if (TargetingIntention != null)
		{
			if (TargetingIntention.TargetingOnUnit)
			{
				if (SecondaryTargetingIntention != null)
				{
					intrenalTargetPosition = this.SecondaryTargetingIntention.TargetPosition;
				}

				targetPosition = TargetingIntention.TargetPosition;
				sendAltitude = true;
			}
		}

		// Secondary arrow start: the unit's position, or the primary's target when the primary
		// targets a position; that case also measures altitude from the primary target to the
		// secondary target.
		WorldPosition secondTargetPosition = this.WorldBattleUnit.WorldPosition;
		if (this.SecondaryTargetingIntention != null)
		{
			if (TargetingIntention != null)
			{
				if (TargetingIntention.TargetingOnUnit == false)
				{
					secondTargetPosition = TargetingIntention.TargetPosition;
					startPosition = TargetingIntention.TargetPosition;
					targetPosition = this.SecondaryTargetingIntention.TargetPosition;
					sendAltitude = true;
				}
			}
		}
		// The primary arrow uses full color and the secondary is darkened to 65 percent.
		RefreshTargetingIntentionFeedback(intrenalTargetPosition, this.TargetingIntention, this.targetingIntentionFeedbackData, 1f);
		RefreshTargetingIntentionFeedback(secondTargetPosition, this.SecondaryTargetingIntention, this.secondaryTargetingIntentionFeedbackData, 0.65f);

		// Altitude is reported only for a unit-targeting primary, or for a position primary
		// followed by a secondary; every other case turns the event off.
		if (sendAltitude)
		{
			ComputeAltitudeDifferenceWithTarget(startPosition, targetPosition);
			RefreshAltitudeStatusVisibility();
		}
		else
		{
			WorldBattleUnit.AlterationController.NotifyEvent(Alteration_UnitStatChange.EventAltitude, false);
		}
	}
	#endregion
	#endregion
}
