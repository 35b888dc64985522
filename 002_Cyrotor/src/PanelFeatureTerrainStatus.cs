/*
 * Shows a terrain status row for tooltips whose context is a WorldPosition or a positionable
 * object, but only on tiles the positioning service reports as frozen water. The title and
 * description come from the GUI element "TerrainStatusFrozen", or "TerrainStatusFrozenNavalPack"
 * when that downloadable content is shared. The description is wrapped to the width recorded in
 * Awake, and the panel is resized to fit the wrapped lines. OnApplyHighDefinition rescales that
 * width. The positioning service is cached at game load and cleared at unload.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System.Collections;
using UnityEngine;

public class PanelFeatureTerrainStatus : GuiPanelFeature
{
	public AgePrimitiveLabel StatusTitle;

	public AgePrimitiveLabel StatusValue;

	public AgePrimitiveLabel StatusDescription;

	private IWorldPositionningService worldPositionningService;

	/// <summary>
	/// Panel width as laid out in Awake; it is the baseline both for wrapping the description and
	/// for multi-line panels.
	/// </summary>
	public float DefaultWidth { get; set; }

	public override StaticString InternalName
	{
		get
		{
			return "TerrainStatus";
		}
		protected set
		{
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.DefaultWidth = base.AgeTransform.Width;
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		this.worldPositionningService = base.Game.Services.GetService<IWorldPositionningService>();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		// Cleared first so that text left from a previous tooltip does not drive the sizing below.
		this.StatusValue.Text = string.Empty;
		this.StatusDescription.Text = string.Empty;
		bool isVisible = false;
		WorldPosition worldPosition = WorldPosition.Invalid;
		if (this.context is WorldPosition)
		{
			worldPosition = (WorldPosition)this.context;
		}
		else if (this.context is IWorldPositionable)
		{
			worldPosition = (this.context as IWorldPositionable).WorldPosition;
		}
		// An invalid position skips the service call, so the panel stays hidden.
		if (worldPosition.IsValid && this.worldPositionningService.IsFrozenWaterTile(worldPosition))
		{
			isVisible = true;
			string guiElementName = this.InternalName + "Frozen";
			IDownloadableContentService downloadableContentService = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
			if (downloadableContentService != null && downloadableContentService.IsShared(DownloadableContent16.ReadOnlyName))
			{
				guiElementName += "NavalPack";
			}
			GuiElement guiElement;
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(guiElementName, out guiElement))
			{
				// Places the value three title margins plus the title width from the left edge;
				// the next check may replace this with a two-margin formula that honours
				// ForceCaps.
				this.StatusValue.AgeTransform.PixelMarginLeft = this.StatusTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.StatusTitle.Text), false, false) + 3f * this.StatusTitle.AgeTransform.PixelMarginLeft;
				this.StatusValue.Text = guiElement.Title;
				this.StatusDescription.Text = guiElement.Description;
				if (this.StatusValue.AgeTransform.PixelMarginTop == this.StatusTitle.AgeTransform.PixelMarginTop)
				{
					this.StatusValue.AgeTransform.PixelMarginLeft = 2f * this.StatusTitle.AgeTransform.PixelMarginLeft + this.StatusTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(this.StatusTitle.Text), this.StatusTitle.ForceCaps, false);
				}
			}
		}
		// Without a description, the size from the previous show is kept.
		if (!string.IsNullOrEmpty(this.StatusDescription.Text))
		{
			this.StatusDescription.AgeTransform.Width = this.DefaultWidth - this.StatusDescription.AgeTransform.PixelMarginLeft - this.StatusDescription.AgeTransform.PixelMarginRight;
			// Wraps the text now so that TextLines reflects the new width before it is measured.
			this.StatusDescription.ComputeText();
			// Height is the line count times the line height, plus the vertical margins: 3 lines
			// of 16 with margins of 4 and 4 give 56.
			base.AgeTransform.Height = (float)this.StatusDescription.Font.LineHeight * this.StatusDescription.TextLines.Count + this.StatusDescription.AgeTransform.PixelMarginTop + this.StatusDescription.AgeTransform.PixelMarginBottom;
			// A single line shrinks the panel to that line's width plus the horizontal margins;
			// more lines keep the default width.
			if (this.StatusDescription.TextLines.Count == 1)
			{
				base.AgeTransform.Width = this.StatusDescription.AgeTransform.PixelMarginLeft + this.StatusDescription.Font.ComputeTextWidth(this.StatusDescription.TextLines[0], false, true) + this.StatusDescription.AgeTransform.PixelMarginRight;
			}
			else
			{
				base.AgeTransform.Width = this.DefaultWidth;
			}
		}
		yield return base.OnShow(parameters);
		base.AgeTransform.Visible = isVisible;
		yield break;
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.worldPositionningService = null;
		base.OnUnloadGame(game);
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Rounded to whole pixels after scaling: 250 at a scale of 1.5 becomes 375.
		this.DefaultWidth = Mathf.Round(this.DefaultWidth * scale);
	}
}
