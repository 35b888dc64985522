using UnityEngine;
using Cyrotor;
using Cyrotor.Gui;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;

/// <summary>
/// A toggle for one trait family filter; it tells its client through SendMessage when it is
/// clicked.
/// </summary>
public class CustomTraitFamilyFilterToggle : MonoBehaviour
{
    #region Unity variables
    public AgeTransform AgeTransform;
    public AgeControlToggle Toggle;
    public AgePrimitiveLabel FilterLabel;
    #endregion

    private GameObject client;

    #region properties
    /// <summary>
    /// Gets the family assigned with this panel.
    /// </summary>
    public string Family
    {
        get;
        private set;
    }
    #endregion

    /// <summary>
    /// Assigns a Family to the CustomTraitFamilyFilterToggle.
    /// </summary>
    /// <param name="family">The Family to set.</param>
    /// <param name="guiElementPrefix">Prefix for the Gui element containing the Title and Description</param>
    /// <param name="client">The client.</param>
    public void SetContent(string family, string guiElementPrefix, GameObject client)
    {
        this.Family = family;
        this.client = client;

        IGuiPanelHelper guiHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        Diagnostics.Assert(guiHelper != null, "Unable to access GuiPanelHelper");

        GuiElement guiData;
        string filterElementKey = guiElementPrefix + "Filter" + this.Family;
        // A missing GUI element is shown in red with its key, so the gap can be seen on screen
        // instead of failing silently.
        if (!guiHelper.TryGetGuiElement(filterElementKey, out guiData))
        {
            this.FilterLabel.Text = "#FF0000#Missing GuiElement #REVERT#(" + filterElementKey + ")";
            this.AgeTransform.AgeTooltip.Content = string.Empty;
        }
        else
        {
            this.FilterLabel.Text = AgeLocalizer.Instance.LocalizeString(guiData.Title);
            this.AgeTransform.AgeTooltip.Content = guiData.Description;
        }
    }

    /// <summary>
    /// Unloads all values from the panel.
    /// </summary>
    public void UnsetContent()
    {
        this.client = null;
        this.Family = null;
    }

    #region CallBacks
    private void OnToggleFilterCB(GameObject obj)
    {
        if (this.client != null)
        {
            // SendMessage finds OnToggleFilter on the client by name at runtime, so renaming that
            // method breaks this link with no compile error.
            this.client.SendMessage("OnToggleFilter", this);
        }
    }
    #endregion
}
