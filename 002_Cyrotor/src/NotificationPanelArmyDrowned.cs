/*
 * Pop-up for army-drowned notifications that lists one ArmyHitLine row per ArmyHitInfo. The row
 * callback is built in OnLoadGame and dropped in OnUnloadGame, so RefreshContent, run on each
 * show, relies on a loaded game. The auto-popup toggle mirrors a notification setting, and
 * OnShowLocation centers the view on a position and closes the panel.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationPanelArmyDrowned : NotificationPanelBase
{
    // Fields
    public UnityEngine.Transform DrownedArmyLinePrefab;
    public AgeControlScrollView ContentScrollView;
    public AgeTransform ArmyDrownedTable;
    private AgeTransform.RefreshTableItem<ArmyHitInfo> refreshArmyDrownedDelegate;
    
    // Methods
    public override void RefreshContent()
    {
        base.RefreshContent();
        if ((this.guiNotification != null) && (this.notificationItem != null))
        {
            this.SetHeader();
            GuiNotificationArmyDrowned armyDrownedNotification = this.guiNotification as GuiNotificationArmyDrowned;
            // The table height is zeroed before rebuilding; ArrangeChildren then lays out the
            // rows, and the scroll view returns to the top.
            this.ArmyDrownedTable.Height = (0f);
            this.ArmyDrownedTable.ReserveChildren(armyDrownedNotification.ArmyDrownedList.Count, this.DrownedArmyLinePrefab, "Item");
            this.ArmyDrownedTable.RefreshChildrenIList<ArmyHitInfo>(armyDrownedNotification.ArmyDrownedList, this.refreshArmyDrownedDelegate, true, false);
            this.ArmyDrownedTable.ArrangeChildren();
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
        this.refreshArmyDrownedDelegate = new AgeTransform.RefreshTableItem<ArmyHitInfo>(this.RefreshArmyDrowned);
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
        this.refreshArmyDrownedDelegate = null;
        base.OnUnloadGame(game);
    }

    protected override void DefineAutoPopupStatus()
    {
        base.DefineAutoPopupStatus();
        this.autoPopupToggle.State = this.guiNotificationSettingsService.AutoPopupNotificationArmyDrowned;
    }

    protected override void OnSwitchAutoPopupCB(GameObject obj)
    {
        this.guiNotificationSettingsService.AutoPopupNotificationArmyDrowned = this.autoPopupToggle.State;
        base.DefineAutoPopupStatus();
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

    private void RefreshArmyDrowned(AgeTransform tableitem, ArmyHitInfo armyInfo, int index)
    {
        var component = tableitem.GetComponent<ArmyHitLine>();
        // Each row gets its army info together with this panel's game object.
        component.RefreshContent(armyInfo, base.gameObject);
    }
}
