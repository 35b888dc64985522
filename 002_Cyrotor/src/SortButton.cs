/*
 * Drives one clickable column header of a sortable table. SetContent labels it from the GuiElement
 * named prefix + "Sort" + field and keeps a reference to the owning container. When that element
 * has an empty title and a small icon, the header shows the icon instead, resized to the icon's
 * aspect ratio. OnSortCB cycles the two corner arrows and hands the click to the container, which
 * hides the arrows on every other header and re-sorts the lines.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SortButton : MonoBehaviour
{
	public AgePrimitiveImage SortIcon;
	public AgePrimitiveLabel SortLabel;
	public AgePrimitiveImage CornerAscendingImage;
	public AgePrimitiveImage CornerDescendingImage;
	private GuiElement sortGuiElement;
	private SortButtonsContainer parent;

	public string Field { get; private set; }

	public AgeTransform AgeTransform 
	{
		get
		{
			AgeTransform ageTransform = base.GetComponent<AgeTransform>();
			if (ageTransform == null)
			{
				Diagnostics.Assert(ageTransform != null, "The SortedLinesTable does not contain a AgeTransform component");
			}
			return ageTransform;
		}
	}

	/// <summary>
	/// Expects an IGuiService to be registered; its GuiPanelHelper is read straight off the
	/// returned service.
	/// </summary>
	public void SetContent(string field, string guiElementPrefix, SortButtonsContainer parent)
	{
		this.Field = field;
		this.parent = parent;

		var guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
		Diagnostics.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");

		var elementName = guiElementPrefix + "Sort" + field;
		if (!guiPanelHelper.TryGetGuiElement((StaticString)elementName, out this.sortGuiElement))
		{
			Diagnostics.LogWarning("Cannot find a GuiElement with name '{0}' (used to label the sort column).", new object[] {elementName});
			// The fallback label is "/" plus the field name; the icon and tooltip steps are
			// skipped because the method returns here.
			this.SortLabel.Text = "/" + field;
			return;
		}

		this.SortLabel.Text = this.sortGuiElement.Title;
		this.SortLabel.AgeTransform.Visible = true;

		if (this.SortIcon != null)
		{
			this.SortIcon.AgeTransform.Visible = false;

			Texture2D texture2D;
			if ((this.sortGuiElement.Title == string.Empty) && guiPanelHelper.TryGetTextureFromIcon(this.sortGuiElement, GuiPanel.IconSize.Small, out texture2D))
			{
				this.SortLabel.AgeTransform.Visible = false;
				this.SortIcon.AgeTransform.Visible = true;
				this.SortIcon.Image = texture2D;

				// Width follows the fixed height: a 64x32 texture at height 20 gets width 40 and
				// is shifted left by half that width, 20.
				float imageRatio = texture2D.width / (float)texture2D.height;
				float newWidth = this.SortIcon.AgeTransform.Height * imageRatio;
				this.SortIcon.AgeTransform.Width = newWidth;
				this.SortIcon.AgeTransform.PixelOffsetLeft = -0.5f * newWidth;

			}
		}
		AgeTooltip lol = base.GetComponent<AgeTransform>().AgeTooltip;
		if (lol != null)
		{
			lol.Content = AgeLocalizer.Instance.LocalizeString(this.sortGuiElement.Description);
		}
	}

	/// <summary>
	/// Drops the GuiElement and container references and empties Field; DestroySorts calls this on
	/// each header before destroying it.
	/// </summary>
	public void UnsetContent()
	{
		this.sortGuiElement = null;
		this.parent = null;
		this.Field = string.Empty;
	}

	public void OnSortCB(GameObject obj = null)
	{
		// With no arrow shown, a click shows ascending; while exactly one arrow is visible, each
		// further click swaps ascending and descending.
		if (this.CornerAscendingImage.AgeTransform.Visible || this.CornerDescendingImage.AgeTransform.Visible)
		{
			this.CornerAscendingImage.AgeTransform.Visible = (!this.CornerAscendingImage.AgeTransform.Visible);
			this.CornerDescendingImage.AgeTransform.Visible = (!this.CornerDescendingImage.AgeTransform.Visible);
		}
		else
		{
			this.CornerAscendingImage.AgeTransform.Visible = true;
		}
		if (this.parent != null)
		{
			this.parent.OnSort(this);
		}
	}
}
