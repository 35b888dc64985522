/*
 * Plays the entrance and exit animations of stacked modals: the panel that is current before a new
 * one shows gets ModalPush, and the panel current after one hides gets ModalPop.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;

public class GuiModalManager : Cyrotor.Unity.Gui.GuiModalManager
{
    #region Public Methods

    public override void OnModalShow(Cyrotor.Unity.Gui.GuiModalPanel modalPanel)
    {
        // The as cast skips any current modal that is not this project's GuiModalPanel.
        GuiModalPanel modal = CurrentModalPanel as GuiModalPanel;
        if (modal != null)
            modal.ModalPush();

        base.OnModalShow(modalPanel);
    }

    // To Hide a panel
    public override void OnModalHide(Cyrotor.Unity.Gui.GuiModalPanel modalPanel)
    {
        base.OnModalHide(modalPanel);

        GuiModalPanel modal = CurrentModalPanel as GuiModalPanel;
        if (modal != null)
            modal.ModalPop();
    }

    #endregion
}
