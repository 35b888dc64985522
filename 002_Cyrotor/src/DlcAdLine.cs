/*
 * Renders one advertised DLC line: Bind looks up the content's GuiElement by name to set its icon
 * and localized title, and remembers a client object. OnStoreCB sends "OnOpenStore" with the
 * content's SteamAppId to that client, so Bind must have run first.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class DlcAdLine : MonoBehaviour
{
    #region Inspector fields

    public AgePrimitiveImage DlcIconImage;
    public AgePrimitiveLabel DlcNameLabel;

    #endregion

    #region Properties

    public DownloadableContent DownloadableContent { get; private set; }

    #endregion

    #region Private properties

    /// <summary>
    /// Looked up with GetComponent on every access rather than cached.
    /// </summary>
    private AgeTransform AgeTransform
    {
        get
        {
            return this.GetComponent<AgeTransform>();
        }
    }

    private GameObject client;

    #endregion

    #region Public methods

    public void Bind(DownloadableContent downloadableContent, GameObject client)
    {
        this.client = client;

        this.DownloadableContent = downloadableContent;

        var guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
        GuiElement guiDownloadable = null;
        // If the helper or the GuiElement is missing, the icon and label keep their previous
        // content.
        if (guiPanelHelper != null && guiPanelHelper.TryGetGuiElement(downloadableContent.Name, out guiDownloadable))
        {
            Texture2D texture2D;
            if (guiPanelHelper.TryGetTextureFromIcon(guiDownloadable, GuiPanel.IconSize.Small, out texture2D))
            {
                this.DlcIconImage.Image = texture2D;
            }

            this.DlcNameLabel.Text = AgeLocalizer.Instance.LocalizeString(guiDownloadable.Title);
        }
    }

    #endregion

    #region Operations.

    /// <summary>
    /// Relies on client and DownloadableContent set by Bind.
    /// </summary>
    private void OnStoreCB(GameObject obj = null)
    {
        this.client.SendMessage("OnOpenStore", this.DownloadableContent.SteamAppId);
    }

    #endregion
}
