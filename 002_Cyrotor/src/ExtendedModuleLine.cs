/*
 * Drives one module row in a module list, choosing which utility group and buttons appear from the
 * folder the module sits in and from whether it has been published or subscribed. RefreshContent
 * lets the base class fill the row, then hides every optional group and button and re-shows only
 * those that apply. It finishes by reapplying upload state through OnPublicationStarted or
 * OnPublicationComplete. The uploading flag lives on the GuiModule rather than on the row, so a
 * row rebuilt during an upload shows its progress bar again. Progress arrives through
 * RefreshPublicationProgress, and a failure opens a warning panel whose close handler is
 * OnPublicationComplete.
 */
using System;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ExtendedModuleLine : ModuleLine
{
  public AgeControlButton LineSelect;
  public AgeTransform UGCUtilityGroup;
  public AgeTransform CommunityUtilityGroup;
  public AgeTransform WorkshopUtilityGroup;
  public AgeControlButton ShareButton;
  public AgeControlButton UpdateButton;
  public AgeControlButton UnsubscribeButton;
  public AgeTransform ProgressBarGroup;
  public AgeTransform ProgressBar;
  public AgePrimitiveLabel ProgressStatusLabel;
  /// <summary>
  /// Each of these has its Enable set to the module's IsEnabled on every refresh.
  /// </summary>
  public AgeTransform[] FadeWhenDisabled;

  public void OnPublicationStarted()
  {
    // Both groups must be assigned; if either is missing nothing changes, including the
    // IsUploading flag.
    if (this.ProgressBarGroup != null && this.DescriptionGroup != null)
    {
      this.GuiModule.IsUploading = true;
      this.DescriptionGroup.Visible = false;
      this.ProgressBarGroup.Visible = true;
      // Share and Update stay disabled while an upload runs, so a second publication cannot be
      // started from this row.
      this.ShareButton.AgeTransform.Enable = this.UpdateButton.AgeTransform.Enable = false;
    }
  }

  public void OnPublicationComplete(object sender = null, MessagePanelResultEventArgs e = null)
  {
    if (this.ProgressBarGroup != null && this.DescriptionGroup != null)
    {
      this.GuiModule.IsUploading = false;
      this.ProgressBarGroup.Visible = false;
      this.DescriptionGroup.Visible = true;
      this.ProgressStatusLabel.Text = string.Empty;
      this.ShareButton.AgeTransform.Enable = this.UpdateButton.AgeTransform.Enable = true;
    }
  }

  public void OnPublicationFailed(EResult result)
  {
    // The key is built from the result's enum name with its prefix removed, e.g. k_EResultTimeout
    // gives "%UpdateStatusFailTimeout".
    string message = AgeLocalizer.Instance.LocalizeString("%UpdateStatusFail" + result.ToString().Replace("k_EResult", string.Empty));
    // OnPublicationComplete is the panel's handler, so the row leaves upload state only after the
    // warning is dismissed; its optional parameters let it serve both as that handler and as a
    // direct call.
    MessagePanel.Instance.Show(message, string.Empty, MessagePanelButtons.Ok, new MessagePanel.EventHandler(this.OnPublicationComplete), MessagePanelType.WARNING);
  }

  public override void RefreshContent(GuiModule guiModule, GameObject client, int rank = -1, bool visible = true)
  {
    base.RefreshContent(guiModule, client, rank, visible);
    int index = 0;
    for (int length = this.FadeWhenDisabled.Length; index < length; ++index)
      this.FadeWhenDisabled[index].Enable = guiModule.IsEnabled;
    this.LineSelect.AgeTransform.Enable = this.GuiModule.IsEnabled;
    // Every optional group and button is hidden first, so each branch below only turns on what
    // applies.
    this.WorkshopUtilityGroup.Visible = this.CommunityUtilityGroup.Visible = this.UGCUtilityGroup.Visible = false;
    this.ShareButton.AgeTransform.Visible = this.UpdateButton.AgeTransform.Visible = false;
    this.UnsubscribeButton.AgeTransform.Visible = false;
    // UGC modules show Share while PublishedFileId is 0, meaning not yet published, and Update
    // once they have an id.
    if (guiModule.Module.FolderName == RuntimeManager.Folders.UGC.Name)
    {
      this.UGCUtilityGroup.Visible = true;
      if (guiModule.Module.PublishedFileId == 0UL)
        this.ShareButton.AgeTransform.Visible = true;
      else
        this.UpdateButton.AgeTransform.Visible = true;
    }
    else
    {
      this.CommunityUtilityGroup.Visible = true;
      // A subscribed Workshop module swaps the community group for the workshop group with
      // Unsubscribe and enables the row's own transform; a missing subscription service leaves the
      // community group showing.
      if (guiModule.Module.FolderName == RuntimeManager.Folders.Workshop.Name)
      {
        IRuntimeModuleSubscriptionService subscriptionService = Services.GetService<IRuntimeModuleSubscriptionService>();
        if (subscriptionService != null && subscriptionService.IsSubscribed(this.GuiModule.Module.PublishedFileId))
        {
          this.CommunityUtilityGroup.Visible = false;
          this.WorkshopUtilityGroup.Visible = true;
          this.UnsubscribeButton.AgeTransform.Visible = true;
          this.AgeTransform.Enable = true;
        }
      }
    }
    AgeTooltip ageTooltip = this.UnsubscribeButton.AgeTransform.AgeTooltip;
    if (ageTooltip != null)
      ageTooltip.Content = !this.UnsubscribeButton.AgeTransform.Enable ? "%UnsubscribeModDisabledDescription" : "%UnsubscribeModDescription";
    // Upload state is reapplied last because the resets above would otherwise leave the progress
    // bar hidden during an upload.
    if (this.GuiModule.IsUploading)
      this.OnPublicationStarted();
    else
      this.OnPublicationComplete();
  }

  public void RefreshPublicationProgress(IRuntimeModulePublicationTask publicationTask)
  {
    // Without both the bar and the label there is nothing to update.
    if (!(this.ProgressBar != null) || !(this.ProgressStatusLabel != null))
      return;
    float progress = 0.0f;
    // A zero total leaves progress at 0 and avoids dividing by zero; e.g. 250 of 1000 bytes gives
    // 0.25 and a PercentRight of 25.
    if (publicationTask.BytesTotal > 0UL)
      progress = Mathf.Clamp01(publicationTask.BytesProcessed / (float) publicationTask.BytesTotal);
    this.ProgressBar.PercentRight = progress * 100f;
    // The status key is the ItemUpdateStatus enum name with "k_EItem" removed and "%" prepended.
    this.ProgressStatusLabel.Text = AgeLocalizer.Instance.LocalizeString("%" + publicationTask.ItemUpdateStatus.ToString().Replace("k_EItem", string.Empty));
  }
}
