/*
 * Module row variant that adds a third display mode, for a module that cannot be resolved, next to
 * the base class's normal and downloading modes. The refresh and downloading paths both hide the
 * invalid panel. SetInvalidMode hides the other two panels and fills a localized missing-module
 * title.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ExternalModuleLine : ModuleLine
{
  public AgeTransform InvalidModePanel;
  public AgePrimitiveLabel InvalidModeLabel;

  public override void RefreshContent(GuiModule guiModule, GameObject client, int rank = -1, bool visible = true)
  {
    // Hiding the invalid panel before the base refresh returns a row that last showed an invalid
    // module to normal display.
    this.InvalidModePanel.Visible = false;
    base.RefreshContent(guiModule, client, rank, visible);
  }

  public override void SetDownloadingMode(GuiModule guiModule)
  {
    base.SetDownloadingMode(guiModule);
    this.InvalidModePanel.Visible = false;
  }

  public void SetInvalidMode(GuiModule guiModule)
  {
    this.GuiModule = guiModule;
    this.DownloadingModePanel.Visible = false;
    this.NormalModePanel.Visible = false;
    this.InvalidModePanel.Visible = true;
    // The folder is picked by which affix the name contains, with Workshop checked before UGC and
    // the affix removed to leave the bare name; a name with neither affix is labelled Community
    // and used unchanged.
    if (guiModule.InvalidModuleName.Contains(RuntimeManager.Folders.Workshop.Affix))
    {
      string str = guiModule.InvalidModuleName.Replace(RuntimeManager.Folders.Workshop.Affix, string.Empty);
      // The localized template carries $ModuleFolder and $ModuleName placeholders that are
      // replaced here.
      this.InvalidModeLabel.Text = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Workshop").Replace("$ModuleName", str);
    }
    else if (guiModule.InvalidModuleName.Contains(RuntimeManager.Folders.UGC.Affix))
    {
      string str = guiModule.InvalidModuleName.Replace(RuntimeManager.Folders.UGC.Affix, string.Empty);
      this.InvalidModeLabel.Text = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "UGC").Replace("$ModuleName", str);
    }
    else
      this.InvalidModeLabel.Text = AgeLocalizer.Instance.LocalizeString("%MissingModuleTitle").Replace("$ModuleFolder", "Community").Replace("$ModuleName", guiModule.InvalidModuleName);
  }
}
