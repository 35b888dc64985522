/*
 * Shows a menu screen with a breadcrumb label and sets up how it animates in. OnLoad caches the
 * alpha, anchor and scale modifiers found on this object, and SetupDepthDown or SetupDepthUp then
 * fill in their durations, slide offsets and start scale, so those calls only affect modifiers
 * once loading has cached them. SetBreadcrumb builds the label from the prior trail, cleaned into
 * a reused StringBuilder, plus this menu's localized name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Compatibility;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Endless.Gui;
using Cyrotor.Endless.Localization;

public class GuiMenuScreen : GuiScreen
{
	public AgePrimitiveLabel MenuBreadcrumb;
	
	/// <summary>
	/// Cached in OnLoad from components on this same object; a missing component leaves the field
	/// null, and every use checks for that.
	/// </summary>
	private AgeModifierAlpha modifierAlpha;
	private AgeModifierAnchor modifierAnchor;
	private AgeModifierScale modifierScale;

	/// <summary>
	/// Used as the Duration of all three modifiers; ScaleRatio is the starting scale and
	/// ScreenFactor the fraction of Screen.width the screen slides in from.
	/// </summary>
	public float AppearanceSpeed = 0.3f;
	public float ScaleRatio = 0.3f;
	public float ScreenFactor = 0.5f;

    // Optimization : Mutable Must not be Static
    private StringBuilder cleanLine = new StringBuilder();

    #region Properties

    /// <summary>
    /// The base returns an empty string and discards assignments; overrides supply the key that
    /// SetBreadcrumb localizes.
    /// </summary>
    public virtual string MenuName
    {
        get
        {
            return string.Empty;
        }
        set { }
    }

    public virtual void SetBreadcrumb(string previousRank)
    {
        string rank = AgeLocalizer.Instance.LocalizeString(this.MenuName);

        if (!string.IsNullOrEmpty(previousRank))
        {
            // Optimization : Clean as few strings as possible.
            AgeUtils.CleanLine(previousRank, ref this.cleanLine);
            // For example, a previous trail "Main" and rank "Options" give "Main >
            // #FFFCC5#Options"; only the new rank follows the marker.
            MenuBreadcrumb.Text = cleanLine.ToString() + " > #FFFCC5#" + rank;
        }
        else
        {
            MenuBreadcrumb.Text = "#FFFCC5#" + rank;
        }
        // Only the new rank's width counts: a 200-pixel rank sets the right offset to -100.
        MenuBreadcrumb.AgeTransform.PixelOffsetRight = -0.5f * MenuBreadcrumb.Font.ComputeTextWidth(rank, MenuBreadcrumb.ForceCaps);
    }

    public void SetupDepthDown()
    {
        AgeTransform.PivotMode = AgePivotMode.Right;

        if (modifierAlpha != null)
        {
            modifierAlpha.Duration = this.AppearanceSpeed;
        }

        if (modifierAnchor != null)
        {
            modifierAnchor.Duration = this.AppearanceSpeed;
            modifierAnchor.AnimateLeftOffset = true;
            // With ScreenFactor 0.5 on a 1920-wide screen, left starts at 960 and right at -960,
            // both easing to 0, so the screen enters shifted right by half the width.
            modifierAnchor.StartLeftOffset = this.ScreenFactor * Screen.width;
            modifierAnchor.EndLeftOffset = 0f;
            modifierAnchor.AnimateRightOffset = true;
            modifierAnchor.StartRightOffset = -modifierAnchor.StartLeftOffset;
            modifierAnchor.EndRightOffset = -modifierAnchor.EndLeftOffset;
        }
        if (modifierScale != null)
        {
            modifierScale.Duration = this.AppearanceSpeed;
            modifierScale.StartScale = ScaleRatio;
            modifierScale.EndScale = 1f;
        }
    }

    public void SetupDepthUp()
    {
        if (modifierAlpha != null)
        {
            modifierAlpha.Duration = this.AppearanceSpeed;
        }

        if (modifierAnchor != null)
        {
            modifierAnchor.Duration = this.AppearanceSpeed;
            modifierAnchor.AnimateLeftOffset = true;
            // Mirrors SetupDepthDown with the start offset negated, so the screen comes in from
            // the left; the pivot mode is not changed here.
            modifierAnchor.StartLeftOffset = -(this.ScreenFactor * Screen.width);
            modifierAnchor.EndLeftOffset = 0f;
            modifierAnchor.AnimateRightOffset = true;
            modifierAnchor.StartRightOffset = -modifierAnchor.StartLeftOffset;
            modifierAnchor.EndRightOffset = -modifierAnchor.EndLeftOffset;
        }

        if (modifierScale != null)
        {
            modifierScale.Duration = this.AppearanceSpeed;
            modifierScale.StartScale = ScaleRatio;
            modifierScale.EndScale = 1f;
        }
    }

    #endregion

    #region GuiScreen implementation

    protected override System.Collections.IEnumerator OnLoad()
    {
        yield return base.OnLoad();

        modifierAlpha = GetComponent<AgeModifierAlpha>();
        modifierAnchor = GetComponent<AgeModifierAnchor>();
        modifierScale = GetComponent<AgeModifierScale>();
    }    

    #endregion
}
