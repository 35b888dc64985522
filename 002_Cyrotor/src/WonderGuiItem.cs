/*
 * Draws one wonder as a slice of a circular display. Bind stores the wonder, its race quest, the
 * empire's departments, the slice's start angle and whether the wonder is unlocked. It then places
 * the category icon, sets the slice and tooltip angles and calls RefreshContent. RefreshContent
 * sets the tooltip, shows either this empire's construction progress as a gauge or the builder's
 * logo, and dims locked wonders. PlaceIcon puts icons on the middle of the backdrop ring, at an
 * angle offset from the slice start.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using System.Linq;

public class WonderGuiItem : MonoBehaviour
{
	public AgeTransform        AgeTransform;

	public AgePrimitiveSector  TooltipDummy;

	public AgePrimitiveSector  Backdrop;
	public AgePrimitiveImage   CategoryImage;
	public AgePrimitiveImage   OwnerImage;
	public AgePrimitiveSector  WonderImage;
	public AgePrimitiveSector  CompletionGauge;

	public AgeTooltip          Tooltip;

	public float               WonderAngleSpread;
	public float               WonderAngleJitter;
	public float               WonderGaugeStartAngle;
	public float               WonderGaugeEndAngle;
	public float               WonderCategoryAngle;
	public float               WonderOwnerAngle;

	/// <summary>
	/// Shared empty list passed to GetConstructionTurnInfos.
	/// </summary>
	static List<ConstructionResourceStock> emptyList = new List<ConstructionResourceStock>();
	Cyrotor.Unity.Gui.IGuiPanelHelper guiPanelHelper;
	Game game;
	DepartmentOfIndustry.ConstructibleElement wonder;
	Quest wonderRaceQuest;
	DepartmentOfTheInterior departmentOfTheInterior;
	DepartmentOfIndustry departmentOfIndustry;
	/// <summary>
	/// Angle where this slice begins; every other angle field is an offset from it.
	/// </summary>
	float startAngle;
	bool isUnlocked;

	public void Bind(Quest wonderRaceQuest,
	                 DepartmentOfIndustry.ConstructibleElement wonder,
	                 DepartmentOfTheInterior departmentOfTheInterior,
	                 DepartmentOfIndustry departmentOfIndustry,
	                 float currentAngle, bool unlocked)
	{
		this.wonderRaceQuest          = wonderRaceQuest;
		this.startAngle               = currentAngle;
		this.wonder                   = wonder;
		this.departmentOfTheInterior  = departmentOfTheInterior;
		this.departmentOfIndustry     = departmentOfIndustry;
		this.isUnlocked               = unlocked;

		this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;

		IGameService gameService = Services.GetService<IGameService>();
		Diagnostics.Assert(gameService != null && gameService.Game != null && gameService.Game is Game);
		this.game = gameService.Game as Game;

		GuiElement element = null;
		Texture2D texture;
		ExtendedGuiElement wonderCategoryElement;
		// The category icon is shown only when its element has an icon, but it is positioned at
		// its angle either way.
		if (this.guiPanelHelper.TryGetGuiElement(this.wonder.SubCategory, out element))
		{
			wonderCategoryElement = element as ExtendedGuiElement;
			if (this.guiPanelHelper.TryGetTextureFromIcon(wonderCategoryElement, GuiPanel.IconSize.Small, out texture))
			{
				this.CategoryImage.Image                    = texture;
				this.CategoryImage.TintColor                = wonderCategoryElement.Color;
				this.CategoryImage.AgeTransform.Visible     = true;
			}
		}
		this.PlaceIcon(this.WonderCategoryAngle, this.CategoryImage.AgeTransform);

		this.guiPanelHelper                     = Services.GetService<IGuiService>().GuiPanelHelper;

		// The slice covers WonderAngleSpread degrees from its start, for example 30 to 70 with a
		// spread of 40.
		this.WonderImage.MinAngle               = this.startAngle;
		this.WonderImage.MaxAngle               = this.startAngle + this.WonderAngleSpread;

		GuiElement guiElement;
		if (this.guiPanelHelper.TryGetGuiElement(this.wonder.Name, out guiElement) && this.guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Mood, out texture))
		{
			this.WonderImage.Image              = texture;
		}

		// The tooltip sector matches the slice, so hovering anywhere on the slice shows the
		// tooltip.
		this.TooltipDummy.MinAngle = this.WonderImage.MinAngle;
		this.TooltipDummy.MaxAngle = this.WonderImage.MaxAngle;
		this.RefreshContent();
	}

	public void RefreshContent()
	{
		float ageCompletion = 0f;

		#region Tooltip.
		if (this.Tooltip != null)
		{
			// A wonder tied to a race quest shows the quest tooltip; any other wonder shows its
			// own.
			if (this.wonderRaceQuest != null)
			{
				this.Tooltip.Class   = QuestDefinition.CategoryWonder;
				this.Tooltip.Content = this.wonderRaceQuest.Name;
				this.Tooltip.ClientData = this.wonderRaceQuest;
			}
			else
			{
				this.Tooltip.Class   = this.wonder.TooltipClass;
				this.Tooltip.Content = this.wonder.Name;
				this.Tooltip.ClientData = this.wonder;
			}
		}
		#endregion

		// Hidden first, so that only a known builder found below shows the owner logo.
		this.OwnerImage.AgeTransform.Visible = false;
		int builderEmpireIndex = -1;
		// A wonder missing from the forbidden list shows this empire's own progress. Otherwise the
		// stored empire index names its builder, and -1 shows no owner.
		if (!this.departmentOfIndustry.ForbiddenConstructiblesUniqueInWorld.TryGetValue(this.wonder.Name, out builderEmpireIndex))
		{
			// Only the first city found building the wonder feeds the gauge.
			for (int iCity = 0; iCity < this.departmentOfTheInterior.Cities.Count; iCity++)
			{
				City city = this.departmentOfTheInterior.Cities[iCity];
				ConstructionQueue queue = this.departmentOfIndustry.GetConstructionQueue(city.GUID);
				if (queue == null)
				{
					continue;
				}

				Construction construction = queue.Get(this.wonder);
				if (construction == null)
				{
					continue;
				}

				int remainingTurns;
				float constructionCost, completion;
				bool missingResources;
				QueueGuiItem.GetConstructionTurnInfos(city, construction, WonderGuiItem.emptyList, out remainingTurns, out constructionCost, out completion, out missingResources);
				// Clamped to the range 0 to 1, so the gauge never runs past the slice.
				ageCompletion = Mathf.Clamp(constructionCost / completion, 0, 1);

				break;
			}
		}
		else if (builderEmpireIndex != -1)
		{
			Empire empire = this.game.Empires.FirstOrDefault(
					delegate(Empire paramEmpire)
					{
						return paramEmpire.Index == builderEmpireIndex;
					});

			if (empire != null)
			{
				GuiEmpire guiEmpire = new GuiEmpire(empire);

				// Shows the builder's small logo as seen from this empire, drawn in black over a
				// backdrop tinted with the builder's color.
				this.OwnerImage.Image = guiEmpire.GetImageTexture(GuiPanel.IconSize.LogoSmall, this.departmentOfIndustry.Empire as Empire);
				this.OwnerImage.TintColor = Color.black;

				this.Backdrop.TintColor = guiEmpire.Color;
				this.OwnerImage.AgeTransform.Visible = true;
				this.PlaceIcon(this.WonderOwnerAngle, this.OwnerImage.AgeTransform);
			}
		}

		// The gauge grows from the start offset toward the end offset in proportion to completion.
		// Example: start 30, gauge start 2, spread 40, gauge end 2 and completion 0.5 give 32 to
		// 50.
		this.CompletionGauge.AgeTransform.Visible = ageCompletion > 0;
		if (this.CompletionGauge.AgeTransform.Visible)
		{
			this.CompletionGauge.MinAngle = this.startAngle + this.WonderGaugeStartAngle;
			this.CompletionGauge.MaxAngle = this.startAngle + this.WonderGaugeStartAngle + (this.WonderAngleSpread - this.WonderGaugeEndAngle - this.WonderGaugeStartAngle) * ageCompletion;
		}

		if (!this.isUnlocked)
		{
			// Locked wonders are drawn at half opacity. Unlocked ones are drawn at full opacity,
			// with the large icon replacing the mood-sized icon set in Bind.
			this.WonderImage.AgeTransform.Alpha = 0.5f;
		}
		else
		{
			this.WonderImage.AgeTransform.Alpha = 1f;

			GuiElement element = null;
			Texture2D texture;
			if (this.guiPanelHelper.TryGetGuiElement(this.wonder.Name, out element) && this.guiPanelHelper.TryGetTextureFromIcon(element, GuiPanel.IconSize.Large, out texture))
			{
				this.WonderImage.Image = texture;
			}
		}
	}

	private void PlaceIcon(float iconAngle, AgeTransform iconTransform)
	{
		// Angles count from the top: 90 minus the angle converts them to trigonometric angles, and
		// Y is subtracted, so angles grow clockwise when Y points downward. Example: a 200 by 100
		// transform with radii 0.6 and 1.0 gives mid radii 80 and 40. An angle of 0 then puts the
		// icon's centre at (100, 10), and a 20-wide icon gets X 90.
		float centerX      = this.AgeTransform.Width  * 0.5f;
		float centerY      = this.AgeTransform.Height * 0.5f;
		float midRadiusX   = (this.Backdrop.MinRadius + this.Backdrop.MaxRadius) * 0.5f * this.AgeTransform.Width * 0.5f;
		float midRadiusY   = (this.Backdrop.MinRadius + this.Backdrop.MaxRadius) * 0.5f * this.AgeTransform.Height * 0.5f;
		float angularPos   = this.startAngle + iconAngle;

		float testX        = centerX + midRadiusX * Mathf.Cos(Mathf.Deg2Rad * (90f - angularPos));
		float testY        = centerY - midRadiusY * Mathf.Sin(Mathf.Deg2Rad * (90f - angularPos));

		iconTransform.X = testX - 0.5f * iconTransform.Width;
		iconTransform.Y = testY - 0.5f * iconTransform.Height;
	}
}
