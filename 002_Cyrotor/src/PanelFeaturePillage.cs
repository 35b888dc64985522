/*
 * Shows a tooltip panel with the pillage state of a point of interest. OnLoadGame caches the
 * entity repository and world-positioning services, and OnShow relies on both. OnShow finds the
 * point of interest from the context, then picks one of two displays: a "pillaged" countdown, or a
 * defense gauge that shows the change pillaging or recovery will make. It sizes the panel to the
 * status label, and to the gauge when the gauge is shown. After the base show, it hides the panel
 * when no status text was produced or when a downloadable content package is not shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeaturePillage : GuiPanelFeature
{
	private IGameEntityRepositoryService gameEntityRepositoryService;

	public AgePrimitiveLabel PillageTitleLabel;

	public AgePrimitiveLabel PillageStatusLabel;

	public AgeTransform PillageDefenseGaugeGroup;

	public AgePrimitiveImage PillageDefenseGauge;

	public AgePrimitiveImage PillageDefenseProgress;

	public AgePrimitiveLabel PillageDefenseValue;

	public Color PillagingColor;

	public Color RecoveryColor;

	private IWorldPositionningService worldPositionningService;

	public override StaticString InternalName
	{
		get
		{
			return "Pillage";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// Must complete before OnShow, because OnShow dereferences both cached services without
	/// checking them.
	/// </summary>
	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		IGameService gameService = Services.GetService<IGameService>();
		gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
		worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
	}

	/// <summary>
	/// The context can be a world point of interest wrapper, a point of interest, or any
	/// positionable object; in the last case the point of interest is looked up in its region.
	/// </summary>
	protected override IEnumerator OnShow(params object[] parameters)
	{
		PointOfInterest pointOfInterest = null;
		if (context is WorldPointOfInterest)
		{
			pointOfInterest = (context as WorldPointOfInterest).PointOfInterest;
		}
		else if (context is PointOfInterest)
		{
			pointOfInterest = context as PointOfInterest;
		}
		else if (context is IWorldPositionable)
		{
			IWorldPositionable worldPositionable = context as IWorldPositionable;
			Region region = worldPositionningService.GetRegion(worldPositionable.WorldPosition);
			// Only a point of interest at exactly the same world position is taken; if none
			// matches, pointOfInterest stays null and the panel ends up hidden.
			for (int i = 0; i < region.PointOfInterests.Length; i++)
			{
				if (region.PointOfInterests[i].WorldPosition == worldPositionable.WorldPosition)
				{
					pointOfInterest = region.PointOfInterests[i];
					break;
				}
			}
		}
		// Resetting the text and height first means an unsuitable or missing point of interest
		// leaves an empty label, which hides the panel at the end of OnShow.
		PillageStatusLabel.Text = string.Empty;
		base.AgeTransform.Height = PillageStatusLabel.AgeTransform.Height;
		if (pointOfInterest != null && DepartmentOfDefense.IsPointOfInterestSuitableForPillage(pointOfInterest))
		{
			// Already pillaged: the gauge is hidden and only the turns left until recovery are
			// shown, e.g. maximum cooldown 5 and cooldown 2 give 3 turns.
			if (pointOfInterest.SimulationObject.Tags.Contains(DepartmentOfDefense.PillageStatusDescriptor))
			{
				float maximumCooldown = pointOfInterest.GetPropertyValue(SimulationProperties.MaximumPillageCooldown);
				float cooldown = pointOfInterest.GetPropertyValue(SimulationProperties.PillageCooldown);
				int turnsBeforeRecovery = Mathf.RoundToInt(maximumCooldown - cooldown);
				PillageStatusLabel.Text = AgeLocalizer.Instance.LocalizeString("%FeaturePillagePillagedStateTitle");
				AgePrimitiveLabel pillageStatusLabel = PillageStatusLabel;
				pillageStatusLabel.Text = pillageStatusLabel.Text + " (" + turnsBeforeRecovery + AgeLocalizer.Instance.LocalizeString("%TurnSymbol") + ")";
				PillageDefenseGaugeGroup.Visible = false;
			}
			else
			{
				PillageDefenseGaugeGroup.Visible = true;
				float defense = pointOfInterest.GetPropertyValue(SimulationProperties.PillageDefense);
				float maximumDefense = pointOfInterest.GetPropertyValue(SimulationProperties.MaximumPillageDefense);
				bool isPillaging = pointOfInterest.ArmyPillaging.IsValid;
				float progress = 0f;
				int turnCount = 0;
				// progressLeft and progressRight start at the current defense and mark the gauge
				// segment that changes next turn; one of them is moved below.
				float progressLeft = defense;
				float progressRight = defense;
				if (isPillaging)
				{
					if (gameEntityRepositoryService.TryGetValue(pointOfInterest.ArmyPillaging, out var gameEntity))
					{
						Army army = gameEntity as Army;
						if (army != null)
						{
							progress = army.GetPropertyValue(SimulationProperties.PillagePower);
						}
					}
					// Turns until the defense is broken, rounded up: defense 10 and pillage power
					// 4 give ceil(2.5) = 3. With no resolvable army the power stays 0 and the
					// count stays 0.
					if (progress > 0f)
					{
						turnCount = Mathf.CeilToInt(defense / progress);
					}
					// Negated so the shown delta reads as a loss and the segment extends leftward:
					// with defense 10 and power 4, progressLeft becomes 6 and the segment spans 6
					// to 10.
					progress *= -1f;
					progressLeft += progress;
					PillageDefenseProgress.TintColor = PillagingColor;
					PillageStatusLabel.Text = AgeLocalizer.Instance.LocalizeString("%FeaturePillagePillagingStateTitle");
				}
				else
				{
					progress = pointOfInterest.GetPropertyValue(SimulationProperties.PillageDefenseRecovery);
					if (progress > 0f)
					{
						// Turns until full recovery, rounded up: maximum 20, defense 14 and
						// recovery 4 give ceil(1.5) = 2, and progressRight becomes 18.
						turnCount = Mathf.CeilToInt((maximumDefense - defense) / progress);
					}
					progressRight += progress;
					PillageDefenseProgress.TintColor = RecoveryColor;
					PillageStatusLabel.Text = AgeLocalizer.Instance.LocalizeString("%FeaturePillageRecoveryStateTitle");
				}
				AgePrimitiveLabel statusLabel = PillageStatusLabel;
				statusLabel.Text = statusLabel.Text + " (" + turnCount + AgeLocalizer.Instance.LocalizeString("%TurnSymbol") + ")";
				PillageDefenseValue.Text = GuiFormater.FormatGui(defense, false, false, false, 1) + "/" + GuiFormater.FormatGui(maximumDefense, false, false, false, 1) + AgeLocalizer.Instance.LocalizeString("%CityFortificationSymbol") + " (" + GuiFormater.FormatGui(progress, false, false, false, 1) + ")";
				// All gauge edges are fractions of the maximum defense, clamped and scaled to
				// percent, e.g. defense 10 of 20 fills 50.
				PillageDefenseGauge.AgeTransform.PercentRight = Mathf.Clamp(defense / maximumDefense, 0f, 1f) * 100f;
				PillageDefenseProgress.AgeTransform.PercentLeft = Mathf.Clamp(progressLeft / maximumDefense, 0f, 1f) * 100f;
				PillageDefenseProgress.AgeTransform.PercentRight = Mathf.Clamp(progressRight / maximumDefense, 0f, 1f) * 100f;
				base.AgeTransform.Height += PillageDefenseGaugeGroup.Height;
				// The change segment is hidden only when its left edge sits at the maximum, such
				// as during recovery at full defense.
				if (progressLeft != maximumDefense)
				{
					PillageDefenseProgress.AgeTransform.Visible = true;
				}
				else
				{
					PillageDefenseProgress.AgeTransform.Visible = false;
				}
			}
		}
		// When the status label shares the title's row, it is pushed right past the title's
		// rendered text width plus twice the title's left margin.
		if (PillageStatusLabel.AgeTransform.PixelMarginTop == PillageTitleLabel.AgeTransform.PixelMarginTop)
		{
			PillageStatusLabel.AgeTransform.PixelMarginLeft = 2f * PillageTitleLabel.AgeTransform.PixelMarginLeft + PillageTitleLabel.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(PillageTitleLabel.Text), PillageTitleLabel.ForceCaps, false);
		}
		yield return base.OnShow(parameters);
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		// This is set after the base show so that it overrides any visibility the base applies.
		base.AgeTransform.Visible = PillageStatusLabel.Text != string.Empty && downloadableContentService.IsShared(DownloadableContent11.ReadOnlyName);
	}
}
