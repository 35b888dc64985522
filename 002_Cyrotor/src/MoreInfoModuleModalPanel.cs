/*
 * Shows a modal panel describing one module, passed as the single show parameter: its title,
 * author, description, portrait, tags, homepage, release notes and version. On request it opens
 * the module's workshop page in the Steam overlay. OnShow fills every label and copies the same
 * text into each label's tooltip; with any other number of parameters it hides at once. The
 * workshop button is visible only for modules tagged Workshop, and the link callback builds the
 * page address from the prefix constant and the module's published file id.
 */
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MoreInfoModuleModalPanel : GuiPlayerControllerModalPanel
{
    #region Controls
    public AgePrimitiveLabel ModuleNameLabel;

    public AgePrimitiveLabel ModuleAuthorLabel;

    public AgePrimitiveLabel ModuleDescriptionLabel;

    public AgePrimitiveImage ModulePortraitImage;

    public AgeTransform NoPortraitLabel;

    public AgePrimitiveLabel ModuleTagsLabel;

    public AgePrimitiveLabel AuthorWebsiteLabel;

    public AgePrimitiveLabel ModuleChangingNotesLabel;

    public AgePrimitiveLabel ModuleVersionLabel;

    public AgeTransform WorkshopInfoButton;
    #endregion
    #region Layout
    /// <summary>
    /// Module being shown; set in OnShow and read later by the workshop link.
    /// </summary>
    public GuiModule GuiModule { get; set; }
    #endregion Layout 

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (parameters.Length == 1)
        {
            this.GuiModule = parameters[0] as GuiModule;
            this.ModuleNameLabel.Text = this.ModuleNameLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.Title;
            this.ModuleAuthorLabel.Text = this.ModuleAuthorLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.Author;
            this.ModuleDescriptionLabel.Text = this.ModuleDescriptionLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.Description;
            if (this.GuiModule.Portrait != null)
            {
                this.ModulePortraitImage.AgeTransform.Visible = true;
                this.NoPortraitLabel.Visible = false;
                this.ModulePortraitImage.Image = this.GuiModule.Portrait;
            }
            else
            {
                // Without a portrait the image is hidden and a placeholder label shown instead.
                this.ModulePortraitImage.AgeTransform.Visible = false;
                this.NoPortraitLabel.Visible = true;
            }
            this.ModuleTagsLabel.Text = string.Empty;
            var tags = new List<string>();
            for (int i = 0, lth = this.GuiModule.Module.Tags.Length; i < lth; i++)
            {
                var tag = (string)this.GuiModule.Module.Tags[i];
                // Tags that name a RuntimeModuleTags member are listed as they are; any other tag
                // is wrapped in the label's markup codes to set it apart.
                if (Enum.IsDefined(typeof(RuntimeModuleTags), tag))
                {
                    tags.Add((string)this.GuiModule.Module.Tags[i]);
                }
                else
                {
                    tags.Add("#FF0000#" + tag + "#REVERT#");
                }
            }
            // Tags are joined with a comma and a space, e.g. known tags A and B give "A, B".
            this.ModuleTagsLabel.Text = this.ModuleTagsLabel.AgeTransform.AgeTooltip.Content = string.Join(", ", tags.ToArray());
            // Compares the module's tags against the Workshop member's name converted to
            // StaticString.
            this.WorkshopInfoButton.Visible = this.GuiModule.Module.Tags.Contains((StaticString)RuntimeModuleTags.Workshop.ToString());
            this.AuthorWebsiteLabel.Text = this.AuthorWebsiteLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.Homepage;
            this.ModuleChangingNotesLabel.Text = this.ModuleChangingNotesLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.ReleaseNotes;
            this.ModuleVersionLabel.Text = this.ModuleVersionLabel.AgeTransform.AgeTooltip.Content = this.GuiModule.Version;
        }
        else
        {
            this.Hide(false);
        }
    }

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    private void OnLinkToWorkshopCB(GameObject obj = null)
    {
        Diagnostics.Log("Opening steam overlay to web page : " + SteamFileDetailsPagePathPrefix + this.GuiModule.Module.PublishedFileId);
        SteamFriends steamFriendsService = SteamAPI.SteamFriends;
        // The overlay opens on the prefix followed by the file id, the same address logged just
        // above.
        steamFriendsService.ActivateGameOverlayToWebPage(SteamFileDetailsPagePathPrefix + this.GuiModule.Module.PublishedFileId);
    }

    public const string SteamFileDetailsPagePathPrefix = "http://steamcommunity.com/sharedfiles/filedetails/?id=";
}
