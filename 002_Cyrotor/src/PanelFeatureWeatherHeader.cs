/*
 * Fills a weather header panel for one map position and hides the panel when there is nothing to
 * show. OnShow takes the position from the panel context, either a WorldPosition or an
 * IWorldPositionable. It asks the weather service for the weather definition there and uses that
 * definition's GUI element for the title, the description and two icon textures, sizing the panel
 * to the description. OnLoadGame must run before OnShow, because OnShow uses the weather service
 * it fetches. OnHide releases the dynamic textures loaded during the show, and OnUnloadGame drops
 * the service references.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;

public class PanelFeatureWeatherHeader : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Image;

	public AgePrimitiveImage CategoryIcon;

	public AgePrimitiveLabel CategoryTitle;

	public AgeTransform DescriptionBackground;

	public AgePrimitiveLabel Description;

	private IWeatherService weatherService;

	private IWorldPositionningService worldPositionningService;

	/// <summary>
	/// Localization key for the category caption, which is written only when a large icon texture
	/// is found.
	/// </summary>
	private StaticString categoryLocation = new StaticString("%WeatherCategoryTitle");

	public override StaticString InternalName
	{
		get
		{
			return new StaticString("WeatherHeader");
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.weatherService = base.Game.Services.GetService<IWeatherService>();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Stays Invalid for any other context type, so no weather is looked up and the panel hides
		// itself further down.
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		WeatherDefinition weatherDefinition = null;
		if (worldPosition.IsValid)
		{
			weatherDefinition = this.weatherService.GetWeatherDefinitionAtPosition(worldPosition);
		}
		if (this.Image != null && weatherDefinition != null)
		{
			GuiElement guiElement;
			base.GuiService.GuiPanelHelper.TryGetGuiElement(weatherDefinition.Name, out guiElement);
			if (guiElement != null)
			{
				this.Title.Text = guiElement.Title;
				// Both heights are reset to zero first, so an empty description leaves no leftover
				// height from a previous show.
				this.Description.AgeTransform.Height = 0f;
				this.DescriptionBackground.Height = 0f;
				this.Description.Text = guiElement.Description;
				if (!string.IsNullOrEmpty(this.Description.Text))
				{
					this.Description.ComputeText();
					// Panel height is lines times line height plus the label's margins; e.g. line
					// height 16, 3 lines, top margin 8, bottom 6 gives 48+8+6 = 62.
					base.AgeTransform.Height = this.Description.Font.LineHeight * this.Description.TextLines.Count + this.Description.AgeTransform.PixelMarginTop + this.Description.AgeTransform.PixelMarginBottom;
					// Background covers the text lines plus the part of the label's top margin not
					// already taken by its own top margin; with the numbers above and a background
					// top margin of 4 this is 48+(8-4) = 52.
					this.DescriptionBackground.Height = (float)this.Description.Font.LineHeight * this.Description.TextLines.Count + (this.Description.AgeTransform.PixelMarginTop - this.DescriptionBackground.PixelMarginTop);
				}
				UnityEngine.Texture2D texture;
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Large, out texture))
				{
					this.Image.Image = texture;
					this.CategoryTitle.Text = AgeLocalizer.Instance.LocalizeString(this.categoryLocation);
				}
				// With a small icon the caption stays attached on both sides. Without one the icon
				// is hidden, any texture it still holds is released, and the detached caption
				// moves to the icon's X to take its place.
				if (base.GuiService.GuiPanelHelper.TryGetTextureFromIcon(guiElement, GuiPanel.IconSize.Small, out texture))
				{
					this.CategoryIcon.AgeTransform.Visible = true;
					this.CategoryIcon.Image = texture;
					this.CategoryTitle.AgeTransform.AttachLeft = true;
					this.CategoryTitle.AgeTransform.AttachRight = true;
				}
				else
				{
					this.CategoryIcon.AgeTransform.Visible = false;
					if (this.CategoryIcon.Image != null)
					{
						AgeManager.Instance.SafeReleaseDynamicTexture(this.CategoryIcon.Image.name);
						this.CategoryIcon.Image = null;
					}
					this.CategoryTitle.AgeTransform.AttachLeft = false;
					this.CategoryTitle.AgeTransform.AttachRight = false;
					this.CategoryTitle.AgeTransform.X = this.CategoryIcon.AgeTransform.X;
				}
			}
		}
		// A missing large texture, whether from no weather, no GUI element or no icon, makes the
		// panel hide rather than show.
		if (this.Image.Image == null)
		{
			yield return this.OnHide(true);
			yield break;
		}
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Base hide finishes first, then each dynamic texture is released by name and cleared, so
		// the next show starts with empty images.
		yield return base.OnHide(instant);
		if (this.Image != null && this.Image.Image != null)
		{
			string name = this.Image.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			this.Image.Image = null;
		}
		if (this.CategoryIcon != null && this.CategoryIcon.Image != null)
		{
			string name = this.CategoryIcon.Image.name;
			AgeManager.Instance.SafeReleaseDynamicTexture(name);
			this.CategoryIcon.Image = null;
		}
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		// Cleared before the base unload so no service reference outlives the game.
		this.weatherService = null;
		this.worldPositionningService = null;
		base.OnUnloadGame(game);
	}
}
