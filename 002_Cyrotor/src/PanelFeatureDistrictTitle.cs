/*
 * Shows the title and level of a district for a panel whose context is a District, a positionable
 * object or a WorldPosition. OnLoadGame fetches the world positioning service and OnUnloadGame
 * drops it; without the service, only a District context can be resolved. OnShow resolves the
 * district, picks its title by checking special tags before the district type, then writes the
 * level text and level-up hint and sizes the panel. After the base show, it hides the panel when
 * no district was found.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelFeatureDistrictTitle : GuiPanelFeature
{
	public override StaticString InternalName
	{
		get
		{
			return "DistrictTitle";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		yield break;
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		this.worldPositionningService = null;
		base.OnUnloadGame(game);
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// A position is matched first against the city districts of its region. Only if none
		// matches is it checked against the districts of the city's camp; a position with no match
		// leaves district null.
		District district = null;
		if (this.context is District)
		{
			district = (this.context as District);
		}
		else if (this.worldPositionningService != null)
		{
			WorldPosition worldPosition = WorldPosition.Invalid;
			if (this.context is IWorldPositionable)
			{
				worldPosition = (this.context as IWorldPositionable).WorldPosition;
			}
			else if (this.context is WorldPosition)
			{
				worldPosition = (WorldPosition)this.context;
			}
			// An invalid position, such as one from a context of another type, skips the search.
			if (worldPosition.IsValid)
			{
				Region region = this.worldPositionningService.GetRegion(worldPosition);
				if (region != null && region.City != null)
				{
					for (int i = 0; i < region.City.Districts.Count; i++)
					{
						if (region.City.Districts[i].WorldPosition == worldPosition)
						{
							district = region.City.Districts[i];
							break;
						}
					}
				}
				if (district == null && region != null && region.City != null && region.City.Camp != null)
				{
					for (int j = 0; j < region.City.Camp.Districts.Count; j++)
					{
						if (region.City.Camp.Districts[j].WorldPosition == worldPosition)
						{
							district = region.City.Camp.Districts[j];
							break;
						}
					}
				}
			}
		}
		if (district != null)
		{
			// Tags are checked in this order, so a district carrying several of them takes the
			// first match. If the GuiElement lookup fails, Title keeps whatever text it had
			// before.
			if (district.SimulationObject.Tags.Contains(DistrictImprovementDefinition.ReadOnlyWonderClass))
			{
				StaticString improvementName = district.GetDescriptorNameFromType(DistrictImprovementDefinition.ReadOnlyWonderClass);
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(improvementName, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			else if (district.SimulationObject.Tags.Contains(DistrictImprovementDefinition.ReadOnlyOrbUnlockClass))
			{
				StaticString improvementName = district.GetDescriptorNameFromType(DistrictImprovementDefinition.ReadOnlyOrbUnlockClass);
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(improvementName, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			else if (district.SimulationObject.Tags.Contains(DistrictImprovementDefinition.ReadOnlyAltarOfAurigaClass))
			{
				StaticString improvementName = district.GetDescriptorNameFromType(DistrictImprovementDefinition.ReadOnlyAltarOfAurigaClass);
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(improvementName, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			else if (district.Type == DistrictType.Improvement)
			{
				StaticString improvementName = district.GetDescriptorNameFromType("DistrictImprovement");
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(improvementName, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			else if (district.Type == DistrictType.Camp)
			{
				StaticString improvementName = district.GetDescriptorNameFromType(Camp.ReadOnlyDescriptorType);
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(improvementName, out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			else
			{
				// Other district types look up a GuiElement named after the enum value itself.
				GuiElement guiElement;
				if (base.GuiService.GuiPanelHelper.TryGetGuiElement(district.Type.ToString(), out guiElement))
				{
					this.Title.Text = guiElement.Title;
				}
			}
			// The stored level starts at zero and is shown plus one. For example, a stored level
			// of 1 displays as level 2, and the hint names 2 as current and 3 as next.
			int value = (int)district.GetPropertyValue(SimulationProperties.Level);
			// Exploitation and camp districts show no level and no hint, and the panel shrinks to
			// the Level label's height.
			if (district.Type.ToString() != "Exploitation" && district.Type != DistrictType.Camp)
			{
				this.Level.Text = AgeLocalizer.Instance.LocalizeString("%DistrictLevelFormat").Replace("$Level", (value + 1).ToString());
				// The hint is shown while the stored level is below the city's
				// MaximumDistrictLevel; at or above it, the maximum-reached text is used instead.
				if (value < (int)district.City.GetPropertyValue(SimulationProperties.MaximumDistrictLevel))
				{
					string text = AgeLocalizer.Instance.LocalizeString("%DistrictLevelUpHowTo");
					text = text.Replace("$CurrentLevel", (value + 1).ToString());
					text = text.Replace("$NextLevel", (value + 2).ToString());
					text = text.Replace("$DistrictCount", DepartmentOfTheInterior.MinimumNumberOfExtensionNeighbourForLevelUp.ToString());
					// Height is zeroed before ForceText and read afterwards to size the background
					// below it.
					this.LevelUpHowToLabel.AgeTransform.Height = 0f;
					this.LevelUpHowToLabel.ForceText(text);
				}
				else
				{
					this.LevelUpHowToLabel.AgeTransform.Height = 0f;
					this.LevelUpHowToLabel.ForceText(AgeLocalizer.Instance.LocalizeString("%DistrictLevelUpMaximumReached"));
				}
				this.LevelUpHowToLabel.AgeTransform.Visible = true;
				this.LevelUpHowToBackground.AgeTransform.Visible = true;
				this.LevelUpHowToBackground.AgeTransform.Height = this.LevelUpHowToLabel.AgeTransform.Height + this.LevelUpHowToLabel.AgeTransform.PixelMarginBottom;
				// The panel height ends at the bottom of the hint background.
				base.AgeTransform.Height = this.LevelUpHowToBackground.AgeTransform.Y + this.LevelUpHowToBackground.AgeTransform.Height;
			}
			else
			{
				this.Level.Text = string.Empty;
				this.LevelUpHowToLabel.AgeTransform.Height = 0f;
				this.LevelUpHowToLabel.AgeTransform.Visible = false;
				this.LevelUpHowToBackground.AgeTransform.Visible = false;
				base.AgeTransform.Height = this.Level.AgeTransform.Height;
			}
			// When Level shares Title's top margin, the two sit on one line. Level is then pushed
			// right by twice Title's left margin plus the measured width of the title text.
			if (this.Level.AgeTransform.PixelMarginTop == this.Title.AgeTransform.PixelMarginTop)
			{
				this.Level.AgeTransform.PixelMarginLeft = 2f * this.Title.AgeTransform.PixelMarginLeft + this.Title.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.Title.Text), this.Title.ForceCaps, false);
			}
		}
		yield return base.OnShow(parameters);
		// This is set after the base show, so the panel stays hidden when no district was
		// resolved.
		base.AgeTransform.Visible = (district != null);
		yield break;
	}

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Level;

	public AgePrimitiveImage LevelUpHowToBackground;

	public AgePrimitiveLabel LevelUpHowToLabel;

	private IWorldPositionningService worldPositionningService;
}
