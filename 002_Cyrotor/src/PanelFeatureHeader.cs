/*
 * Fills a tooltip header with a large image, a title, and a category line (icon plus text) for
 * whatever context the panel receives. Each part tries several sources in a fixed priority order.
 * The category text can be rewritten as a mercenary format and gets a parenthesised subcategory
 * appended. IsMercenary depends on the player controller repository, which OnShow fetches lazily.
 * OnHide frees the dynamic textures loaded for the image and category icon.
 */
using System.Collections;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureHeader : GuiPanelFeature
{
	public AgePrimitiveImage Image;

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage CategoryIcon;

	public AgePrimitiveLabel CategoryTitle;

	public AgeTransform ImageOverlayGroup;

	public AgePrimitiveImage ImageOverlay;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	/// <summary>
	/// Set from the feature description. When true, a MultipleConstructibleTooltipData context
	/// takes its image and title from its technology definition.
	/// </summary>
	private bool technologyOnly;

	/// <summary>
	/// Holds the category line text, rebuilt from empty on every show.
	/// </summary>
	private string format = string.Empty;

	public override Cyrotor.StaticString InternalName
	{
		get
		{
			return "Header";
		}
		protected set
		{
		}
	}

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		// Only an element named "TechnologyOnly" sets the flag. A value that fails to parse leaves
		// it false.
		if (featureDescription.Name == "TechnologyOnly")
		{
			bool.TryParse(featureDescription.GetAttribute("Value"), out technologyOnly);
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		GuiElement guiElement = null;
		IGuiEntity contextGuiEntity = context as IGuiEntity;
		MultipleConstructibleTooltipData contextMultipleConstructibleTooltipData = null;
		if (technologyOnly && context is MultipleConstructibleTooltipData)
		{
			contextMultipleConstructibleTooltipData = (context as MultipleConstructibleTooltipData);
		}
		// Image priority: the technology definition for technology-only tooltips, then the
		// provider's own texture, then the entity's Gui, then a GUI element looked up by content.
		// A provider texture is assigned directly and leaves guiElement null.
		if (Image != null)
		{
			Texture2D texture = default(Texture2D);
			if (contextMultipleConstructibleTooltipData != null)
			{
				base.GuiService.GuiPanelHelper.TryGetGuiElement(contextMultipleConstructibleTooltipData.TechnologyDefinition.Name, out guiElement);
			}
			else if (context is IImageFeatureProvider)
			{
				if ((context as IImageFeatureProvider).TryGetTextureFromIcon(GuiPanel.IconSize.Large, out texture))
				{
					Image.Image = texture;
				}
			}
			else if (contextGuiEntity != null)
			{
				guiElement = contextGuiEntity.Gui;
			}
			else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement))
			{
			}
			if (guiElement != null && base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
			{
				Image.Image = texture;
			}
		}
		if (ImageOverlay != null)
		{
			// The overlay group starts hidden. It is shown only for a GuiUnit whose live unit or
			// snapshot is embarked.
			ImageOverlayGroup.Visible = false;
			if (context is IImageFeatureProvider)
			{
				GuiUnit guiUnit = context as GuiUnit;
				if (guiUnit != null && (guiUnit.Unit != null || guiUnit.UnitSnapshot != null) && ImageOverlayGroup != null)
				{
					ImageOverlayGroup.Visible = (guiUnit.Unit != null && guiUnit.Unit.Embarked) || (guiUnit.UnitSnapshot != null && guiUnit.UnitSnapshot.Embarked);
				}
			}
		}
		Title.Text = string.Empty;
		// Content beginning with "%" goes into the title unchanged, ahead of every other title
		// source.
		if (content.StartsWith("%"))
		{
			Title.Text = content;
		}
		else if (contextMultipleConstructibleTooltipData != null)
		{
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(contextMultipleConstructibleTooltipData.TechnologyDefinition.Name, out guiElement))
			{
				Title.Text = guiElement.Title;
			}
		}
		else if (context is ITitleFeatureProvider)
		{
			Title.Text = (context as ITitleFeatureProvider).Title;
		}
		else if (contextGuiEntity != null && contextGuiEntity.Gui != null)
		{
			Title.Text = contextGuiEntity.Gui.Title;
		}
		else if (base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement))
		{
			Title.Text = guiElement.Title;
		}
		else
		{
			Title.Text = content;
		}
		// The repository is fetched once, and only when the running game is a Game. IsMercenary
		// returns false while it is missing.
		if (playerControllerRepositoryService == null)
		{
			Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
			if (gameService != null && gameService.Game != null && (gameService.Game is Game))
			{
				playerControllerRepositoryService = (gameService.Game as Game).GetService<IPlayerControllerRepositoryService>();
			}
		}
		GuiUnit contextGuiUnit = context as GuiUnit;
		IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		// Shifted units under the shared downloadable content get their design's ShiftedLarge
		// icon. This replaces any image set earlier in this method.
		if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent13.ReadOnlyName) && contextGuiUnit != null && contextGuiUnit.IsShifted && guiPanelHelper.TryGetGuiElement(contextGuiUnit.UnitDesign.Name, out guiElement))
		{
			if (guiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.ShiftedLarge, out Texture2D texture))
			{
				Image.Image = texture;
			}
		}
		// Both are reset so the element found for the title does not leak into the category
		// lookup.
		format = string.Empty;
		guiElement = null;
		ICategoryProvider contextCategory = context as ICategoryProvider;
		// Category priority: the provider's Category element, then the entity's Gui, then a GUI
		// element looked up by content.
		if (contextCategory == null || !base.GuiService.GuiPanelHelper.TryGetGuiElement(contextCategory.Category, out guiElement))
		{
			if (contextGuiEntity != null)
			{
				guiElement = contextGuiEntity.Gui;
			}
			else
			{
				base.GuiService.GuiPanelHelper.TryGetGuiElement(content, out guiElement);
			}
		}
		if (guiElement != null)
		{
			format = AgeLocalizer.Instance.LocalizeString(guiElement.Title);
			if (IsMercenary(contextGuiUnit))
			{
				// Fills the "$Type" placeholder of the localized template with the mercenary title
				// and the "$Category" placeholder with the category title found above.
				format = AgeLocalizer.Instance.LocalizeString("%CategoryUnitTitleFormat").Replace("$Type", AgeLocalizer.Instance.LocalizeString("%CategoryMercenaryTitle")).Replace("$Category", format);
			}
			if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out Texture2D texture))
			{
				CategoryIcon.AgeTransform.Visible = true;
				CategoryIcon.Image = texture;
				// With an icon present, the title stays attached on both sides next to it.
				CategoryTitle.AgeTransform.AttachLeft = true;
				CategoryTitle.AgeTransform.AttachRight = true;
			}
			else
			{
				// With no small icon, the previous dynamic texture is released so it is not kept.
				// The title then moves to the icon's X to take its place.
				CategoryIcon.AgeTransform.Visible = false;
				if (CategoryIcon.Image != null)
				{
					AgeManager.Instance.SafeReleaseDynamicTexture(CategoryIcon.Image.name);
					CategoryIcon.Image = null;
				}
				CategoryTitle.AgeTransform.AttachLeft = false;
				CategoryTitle.AgeTransform.AttachRight = false;
				CategoryTitle.AgeTransform.X = CategoryIcon.AgeTransform.X;
			}
		}
		else
		{
			format = AgeLocalizer.Instance.LocalizeString(content);
		}
		guiElement = null;
		PointOfInterest pointOfInterest = context as PointOfInterest;
		// The subcategory is appended unless the context is a Fortress facility point of interest
		// that is not yet tagged as revealed. For example, a category "A" with subcategory title
		// "B" gives "A (B)".
		if (contextCategory != null && (pointOfInterest == null || !(pointOfInterest.Type == Fortress.Facility) || pointOfInterest.SimulationObject.Tags.Contains(Fortress.RevealedFacility)))
		{
			StaticString subCategory = contextCategory.SubCategory;
			base.GuiService.GuiPanelHelper.TryGetGuiElement(subCategory, out guiElement);
		}
		if (guiElement != null)
		{
			format = format + " (" + AgeLocalizer.Instance.LocalizeString(guiElement.Title) + ")";
		}
		CategoryTitle.Text = format;
		yield return base.OnShow(parameters);
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Textures are released after the base hide completes. References are then cleared so the
		// next show starts empty.
		yield return base.OnHide(instant);
		if (Image != null && Image.Image != null)
		{
			string name = Image.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			Image.Image = null;
		}
		if (CategoryIcon != null && CategoryIcon.Image != null)
		{
			string name = CategoryIcon.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			CategoryIcon.Image = null;
		}
	}

	/// <summary>
	/// True only when the unit belongs to the active player's empire, is not in an army with a
	/// catspaw, and its design carries the mercenary tag.
	/// </summary>
	private bool IsMercenary(GuiUnit guiUnit)
	{
		if (guiUnit == null || guiUnit.Empire == null)
		{
			return false;
		}
		return IsMercenary(guiUnit.Empire, guiUnit);
	}

	private bool IsMercenary(Empire onlooker, GuiUnit guiUnit)
	{
		if (guiUnit == null)
		{
			return false;
		}
		if (guiUnit.TryGetUnitGarrison() is Army army && army.HasCatspaw)
		{
			return false;
		}
		return IsMercenary(onlooker, guiUnit.UnitDesign);
	}

	private bool IsMercenary(Empire designEmpire, UnitDesign unitDesign)
	{
		if (designEmpire == null)
		{
			return false;
		}
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}
		// Empires are compared by index, not by reference.
		if (playerControllerRepositoryService.ActivePlayerController.Empire.Index != designEmpire.Index)
		{
			return false;
		}
		if (!unitDesign.Tags.Contains(TradableUnit.ReadOnlyMercenary))
		{
			return false;
		}
		return true;
	}
}
