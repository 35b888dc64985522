/*
 * Draws a DLC icon in one of two modes. The first RefreshContent shows a single piece of content:
 * its icon, a backdrop tint and opacity depending on subscription and activation, and a tooltip
 * made of title, status, description and content type. The second shows a "+N" badge for a group
 * of contents and hands the array to the tooltip as client data.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DlcIcon : MonoBehaviour
{
    #region Inspector fields

    public AgeTransform AgeTransform;
    public AgePrimitiveImage Image;
    public AgePrimitiveImage Backdrop;
    public AgePrimitiveLabel ExtraPacksIconLabel;

    /// <summary>
    /// Backdrop tints for the three states, set in the inspector.
    /// </summary>
    public Color ActivatedColor;
    public Color NotActivatedColor;
    public Color NotSubscribedColor;

    #endregion

    #region Public methods

    /// <summary>
    /// Apart from hiding the badge, nothing changes when the helper or the content's GuiElement is
    /// missing.
    /// </summary>
    public void RefreshContent(DownloadableContent downloadableContent, bool activated, bool subscribed)
    {
        var guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        GuiElement guiDownloadable = null;
        // Single mode hides the "+N" badge that the array overload shows.
        this.ExtraPacksIconLabel.AgeTransform.Visible = false;
        if (guiPanelHelper != null && guiPanelHelper.TryGetGuiElement(downloadableContent.Name, out guiDownloadable))
        {
            Texture2D texture2D;
            if (guiPanelHelper.TryGetTextureFromIcon(guiDownloadable, GuiPanel.IconSize.Small, out texture2D))
            {
                this.Image.Image = texture2D;
            }

            var ageTooltip = this.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                // The tooltip begins with a literal markup prefix followed by the localized title;
                // status, description and type are appended below.
                ageTooltip.Content = "#57BCE6#" + AgeLocalizer.Instance.LocalizeString(guiDownloadable.Title) + " ";
            }

            if (subscribed)
            {
                this.AgeTransform.Alpha = 1.0f;
                if (ageTooltip != null)
                {
                    if (activated)
                    {
                        this.Backdrop.TintColor = this.ActivatedColor;
                        ageTooltip.Content += AgeLocalizer.Instance.LocalizeString("%DlcActivatedTitle");
                    }
                    else
                    {
                        this.Backdrop.TintColor = this.NotActivatedColor;
                        ageTooltip.Content += AgeLocalizer.Instance.LocalizeString("%DlcNotActivatedTitle");
                    }
                }
            }
            else
            {
                // Unsubscribed content is dimmed to 0.4 alpha whether or not it is activated.
                this.AgeTransform.Alpha = 0.4f;
                this.Backdrop.TintColor = this.NotSubscribedColor;
                if (ageTooltip != null)
                {
                    ageTooltip.Content += AgeLocalizer.Instance.LocalizeString("%DlcNotSubscribedTitle");
                }
            }

            if (ageTooltip != null)
            {
                ageTooltip.Content += "\n" + AgeLocalizer.Instance.LocalizeString(guiDownloadable.Description);
                // The key is built from the enum name; a Type value named X gives
                // "%DownloadableContentTypeXTitle".
                ageTooltip.Content += "\n#57BCE6#" + AgeLocalizer.Instance.LocalizeString("%DownloadableContentType" + downloadableContent.Type.ToString() + "Title");
            }
        }
    }

    public void RefreshContent(DownloadableContent[] downloadableContents)
    {
        this.ExtraPacksIconLabel.AgeTransform.Visible = true;
        // The badge shows the count, so three contents give "+3".
        this.ExtraPacksIconLabel.Text = "+" + downloadableContents.Length.ToString();

        // Group mode always uses full opacity and the activated tint, whatever state each content
        // is in.
        this.AgeTransform.Alpha = 1.0f;
        this.Backdrop.TintColor = this.ActivatedColor;
        this.AgeTransform.AgeTooltip.Class = "DlcIconExtra";
        this.AgeTransform.AgeTooltip.Content = "DlcIconExtra";
        // The tooltip of class "DlcIconExtra" receives the whole array to list the grouped
        // contents.
        this.AgeTransform.AgeTooltip.ClientData = downloadableContents;
    }

    #endregion
}
