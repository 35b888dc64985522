/*
 * Pop-up for army-hit notifications that lists one ArmyHitLine row per ArmyHitInfo. The row
 * callback is built in OnLoadGame and cleared in OnUnloadGame, so RefreshContent, run on each
 * show, relies on a loaded game. The auto-popup toggle mirrors a notification setting. The
 * immersive image is swapped for a variant when a particular downloadable content is shared, and
 * OnShowLocation centers the view on a position and closes the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelArmyHit : NotificationPanelBase
{
    // Fields
    public UnityEngine.Transform ArmyHitLinePrefab;
    public AgeControlScrollView ContentScrollView;
    public AgeTransform ArmyHitTable;
    private AgeTransform.RefreshTableItem<ArmyHitInfo> refreshArmyHitDelegate;
    
    // Methods
    public override void RefreshContent()
    {
        base.RefreshContent();
        if ((this.guiNotification != null) && (this.notificationItem != null))
        {
            this.SetHeader();
            GuiNotificationArmyHit event2 = this.guiNotification as GuiNotificationArmyHit;
            // The table height is zeroed before rebuilding; ArrangeChildren then lays out the
            // rows, and the scroll view returns to the top.
            this.ArmyHitTable.Height = (0f);
            this.ArmyHitTable.ReserveChildren(event2.ArmyHitList.Count, this.ArmyHitLinePrefab, "Item");
            this.ArmyHitTable.RefreshChildrenIList<ArmyHitInfo>(event2.ArmyHitList, this.refreshArmyHitDelegate, true, false);
            this.ArmyHitTable.ArrangeChildren();
            this.ContentScrollView.ResetUp();
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
    }

    protected override IEnumerator OnLoadGame()
    {
        yield return base.OnLoadGame();
        this.refreshArmyHitDelegate = new AgeTransform.RefreshTableItem<ArmyHitInfo>(this.RefreshArmyHit);
    }

    protected override IEnumerator OnHide(bool instant)
    {
        yield return base.OnHide(instant);
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        this.RefreshContent();
    }

    protected override void OnUnloadGame(IGame game)
    {
        this.refreshArmyHitDelegate = null;
        base.OnUnloadGame(game);
    }

    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationArmyHit;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        this.guiNotificationSettingsService.AutoPopupNotificationArmyHit = this.autoPopupToggle.State;
        base.DefineAutoPopupStatus();
    }

    protected override void SetImmersiveImage(GuiElement guiElement)
    {
        var service = Services.GetService<IDownloadableContentService>();
        // When DownloadableContent16.ReadOnlyName is shared, the texture name is the large icon
        // path with that name appended; otherwise the base image logic runs.
        if (service.IsShared(DownloadableContent16.ReadOnlyName))
        {
            this.ImmersiveImage.Image = AgeManager.Instance.FindDynamicTexture(guiElement.Icons[GuiPanel.IconSize.Large] + (string)DownloadableContent16.ReadOnlyName, false);
        }
        else
        {
            base.SetImmersiveImage(guiElement);
        }
    }

    private void OnShowLocation(WorldPosition worldPosition)
    {
        // If no view service is found, nothing is centered and the panel stays open.
        var service = Services.GetService<IViewService>();
        if (service != null)
        {
            service.SelectAndCenter(worldPosition);
            this.Hide(false);
        }
    }

    private void RefreshArmyHit(AgeTransform tableitem, ArmyHitInfo armyInfo, int index)
    {
        var component = tableitem.GetComponent<ArmyHitLine>();
        // Each row gets its army info together with this panel's game object.
        component.RefreshContent(armyInfo, base.gameObject);
    }
}
