/*
 * Fills a modal for sharing or updating a module. OnShow needs exactly two parameters, an
 * ExtendedModuleLine and an update-mode bool; with anything else it hides. It copies the module's
 * title, author, description, portrait and tags into labels and tooltips. The notes field shows a
 * localized placeholder, which the focus handlers clear and restore. OnShareModuleCB treats the
 * placeholder as empty notes, passes the module line and notes to
 * MenuModuleSetupScreen.OnConfirmShareModule, and then closes.
 */
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShareModuleModalPanel : GuiPlayerControllerModalPanel
{
    public AgePrimitiveLabel PanelTitleLabel;

    public AgePrimitiveLabel ModuleNameLabel;

    public AgePrimitiveLabel ModuleAuthorLabel;

    public AgePrimitiveLabel ModuleDescriptionLabel;

    public AgePrimitiveImage ModulePortraitImage;

    public AgeTransform NoPortraitLabel;

    public AgePrimitiveLabel ModuleTagsLabel;

    public AgeControlTextArea ChangingNotesTextField;

    public AgePrimitiveLabel ValidateButtonLabel;

    /// <summary>
    /// Hides the base member of the same name and forwards straight to the base cancel handling.
    /// </summary>
    private new void OnCancelCB(GameObject obj)
    {
        base.HandleCancelRequest();
    }

    /// <summary>
    /// Opens the workshop legal agreement page in the Steam overlay through SteamFriends.
    /// </summary>
    private void OnLinkToLegalAgreementsCB(GameObject gameObject)
    {
        SteamFriends steamFriends = SteamAPI.SteamFriends;
        steamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/workshoplegalagreement");
    }

    /// <summary>
    /// Clears the field only while it still holds the placeholder, so notes the user typed are
    /// kept.
    /// </summary>
    private void OnNotesFocusGainedCB(GameObject gameObject)
    {
        if (this.ChangingNotesTextField.AgePrimitiveLabel.Text == AgeLocalizer.Instance.LocalizeString("%ModChangingNotesPlaceholder"))
        {
            this.ChangingNotesTextField.ReplaceInputText(string.Empty);
        }
    }

    /// <summary>
    /// Puts the placeholder back when the field was left empty.
    /// </summary>
    private void OnNotesFocusLostCB(GameObject gameObject)
    {
        if (this.ChangingNotesTextField.AgePrimitiveLabel.Text == string.Empty)
        {
            this.ChangingNotesTextField.ReplaceInputText(AgeLocalizer.Instance.LocalizeString("%ModChangingNotesPlaceholder"));
        }
    }

    /// <summary>
    /// Pressing validate in the notes field just removes keyboard focus from it.
    /// </summary>
    private void OnNotesValidatedCB(GameObject gameObject)
    {
        AgeManager.Instance.FocusedControl = null;
    }

    /// <summary>
    /// Text equal to the placeholder is sent as an empty description.
    /// </summary>
    private void OnShareModuleCB()
    {
        string description = string.Empty;
        if (this.ChangingNotesTextField.AgePrimitiveLabel.Text != AgeLocalizer.Instance.LocalizeString("%ModChangingNotesPlaceholder"))
        {
            description = this.ChangingNotesTextField.AgePrimitiveLabel.Text;
        }
        base.GuiService.GetGuiPanel<MenuModuleSetupScreen>().OnConfirmShareModule(this.ModuleLine, description);
        this.HandleCancelRequest();
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // ModuleLine becomes null if the first parameter is not an ExtendedModuleLine. The second
        // parameter is unboxed to bool.
        if (parameters.Length == 2)
        {
            this.ModuleLine = (parameters[0] as ExtendedModuleLine);
            this.IsUpdateMode = (bool)parameters[1];
            this.PanelTitleLabel.Text = ((!this.IsUpdateMode) ? "%ShareModModalPanelTitle" : "%UpdateModModalPanelTitle");
            // The same mode-dependent string is assigned to the validate button label and to the
            // description tooltip.
            this.ValidateButtonLabel.Text = (this.ModuleDescriptionLabel.AgeTransform.AgeTooltip.Content =
                ((!this.IsUpdateMode) ? "%ShareModTitle" : "%UpdateModTitle"));
            this.ModuleNameLabel.Text = (this.ModuleNameLabel.AgeTransform.AgeTooltip.Content = this.ModuleLine.GuiModule.Title);
            this.ModuleAuthorLabel.Text = (this.ModuleAuthorLabel.AgeTransform.AgeTooltip.Content = this.ModuleLine.GuiModule.Author);
            this.ModuleDescriptionLabel.Text = (this.ModuleDescriptionLabel.AgeTransform.AgeTooltip.Content = this.ModuleLine.GuiModule.Description);
            this.ChangingNotesTextField.ReplaceInputText(AgeLocalizer.Instance.LocalizeString("%ModChangingNotesPlaceholder"));
            // Either the portrait or the "no portrait" label is visible, never both.
            if (this.ModuleLine.GuiModule.Portrait != null)
            {
                this.ModulePortraitImage.AgeTransform.Visible = true;
                this.NoPortraitLabel.Visible = false;
                this.ModulePortraitImage.Image = this.ModuleLine.GuiModule.Portrait;
            }
            else
            {
                this.ModulePortraitImage.AgeTransform.Visible = false;
                this.NoPortraitLabel.Visible = true;
            }
            this.ModuleTagsLabel.Text = string.Empty;
            List<string> tagLabels = new List<string>();
            int i = 0;
            int tagCount = this.ModuleLine.GuiModule.Module.Tags.Length;
            while (i < tagCount)
            {
                // Each tag is cast to string. Names defined in RuntimeModuleTags are listed
                // unchanged, and others are wrapped between the "#FF0000#" and "#REVERT#" markers.
                // For example, a defined "A" and an undefined "B" give "A, #FF0000#B#REVERT#".
                string tagName = (string)this.ModuleLine.GuiModule.Module.Tags[i];
                if (Enum.IsDefined(typeof(RuntimeModuleTags), tagName))
                {
                    tagLabels.Add((string)this.ModuleLine.GuiModule.Module.Tags[i]);
                }
                else
                {
                    tagLabels.Add("#FF0000#" + tagName + "#REVERT#");
                }
                i++;
            }
            this.ModuleTagsLabel.Text = (this.ModuleTagsLabel.AgeTransform.AgeTooltip.Content = string.Join(", ", tagLabels.ToArray()));
        }
        else
        {
            base.Hide(false);
            yield break;
        }
        yield break;
    }

    /// <summary>
    /// Set from the second show parameter. It selects the update titles instead of the share
    /// titles.
    /// </summary>
    public bool IsUpdateMode { get; private set; }

    public ExtendedModuleLine ModuleLine { get; set; }
}
