/*
 * Runs the slide and clip animations of a modal panel and reports its showing and hiding to the
 * tutorial. OnInitialize finds the main panel, top and bottom clippers and backdrop among its
 * children by name suffix, and every later step skips a part that was not found. OnLoad then
 * aligns buttons and tints the backdrop, OnShow and OnHide start the parts' modifiers before the
 * base call, and GuiModalManager calls ModalPush and ModalPop when another modal covers or
 * uncovers this one.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using System.Collections;
using Cyrotor.Extensions;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Runtime;
using System.Collections.Generic;
using Cyrotor.Unity.Serialization;

public class GuiModalPanel : Cyrotor.Unity.Gui.GuiModalPanel
{
    protected AgeTransform mainPanelTransform;
    protected AgeTransform topClipper;
    protected AgeTransform bottomClipper;
    protected AgeTransform backdrop;


    public IGuiService GuiServiceSpec
    {
        get { return GuiService; }
    }

    public void ModalPush()
    {
        // The main panel restarts even while its modifiers are running; the clippers start only
        // when idle.
        if (mainPanelTransform != null && mainPanelTransform.HasModifiers)
            mainPanelTransform.StartAllModifiers();

        if (topClipper != null && topClipper.HasModifiers && !topClipper.ModifiersRunning)
            topClipper.StartAllModifiers();

        if (bottomClipper != null && bottomClipper.HasModifiers && !bottomClipper.ModifiersRunning)
            bottomClipper.StartAllModifiers();
    }

    public void ModalPop()
    {
        // Same checks as ModalPush, with the flag set on every start call.
        if (mainPanelTransform != null && mainPanelTransform.HasModifiers)
            mainPanelTransform.StartAllModifiers(true);

        if (topClipper != null && topClipper.HasModifiers && !topClipper.ModifiersRunning)
            topClipper.StartAllModifiers(true);

        if (bottomClipper != null && bottomClipper.HasModifiers && !bottomClipper.ModifiersRunning)
            bottomClipper.StartAllModifiers(true);
    }

    public virtual void RefreshContent()
    { }


    protected override System.Collections.IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();

        // Includes the panel itself and, by default, only active children.
        AgeTransform[] allChildren = GetComponentsInChildren<AgeTransform>();
        for (int i = 0; i < allChildren.Length; i++)
        {
            // Suffixes are tested in this order on the uppercased name, so a name ending in
            // BACKDROPPANEL counts as the main panel; when several children match one suffix, the
            // last one found wins.
            if (allChildren[i].name.ToUpper().EndsWith("PANEL"))
                mainPanelTransform = allChildren[i];
            else if (allChildren[i].name.ToUpper().EndsWith("TOPCLIPPER"))
                topClipper = allChildren[i];
            else if (allChildren[i].name.ToUpper().EndsWith("BOTTOMCLIPPER"))
                bottomClipper = allChildren[i];
            else if (allChildren[i].name.ToUpper().EndsWith("BACKDROP"))
                backdrop = allChildren[i];
        }
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        
        ButtonAligner[] buttonAligners = GetComponentsInChildren<ButtonAligner>();
        for (int i = 0; i < buttonAligners.Length; i++)
        {
            buttonAligners[i].Align();
        }

        if (backdrop != null)
        {
            // Set to a fixed 70% grey on every load, overwriting any earlier tint.
            backdrop.AgePrimitive.TintColor = new Color(0.7f, 0.7f, 0.7f);
        }
    }   

    // To Show a panel
    protected override System.Collections.IEnumerator OnShow(params object[] parameters)
    {
        // Unlike ModalPush, there is no running check: every found part restarts before the base
        // show runs.
        if (mainPanelTransform != null && mainPanelTransform.HasModifiers)
            mainPanelTransform.StartAllModifiers(true);

        if (topClipper != null && topClipper.HasModifiers)
            topClipper.StartAllModifiers(true);

        if (bottomClipper != null && bottomClipper.HasModifiers)
            bottomClipper.StartAllModifiers(true);

        if (TutorialManager.IsActivated)
        {
            // Only queried while the tutorial is active; the assert requires the service then.
            IEventService eventService = Services.GetService<IEventService>();
            Cyrotor.Diagnostics.Assert(eventService != null);
            eventService.Notify(new EventTutorialPanelShowed(GetType().Name, this.Name, this));
        }

        yield return base.OnShow(parameters);
    }

    protected override System.Collections.IEnumerator OnHide(bool instant)
    {
        // An instant hide starts no modifiers.
        if (mainPanelTransform != null && mainPanelTransform.HasModifiers && !instant)
            mainPanelTransform.StartAllModifiers();

        if (topClipper != null && topClipper.HasModifiers && !instant)
            topClipper.StartAllModifiers();

        if (bottomClipper != null && bottomClipper.HasModifiers && !instant)
            bottomClipper.StartAllModifiers();

        if (TutorialManager.IsActivated)
        {
            IEventService eventService = Services.GetService<IEventService>();
            Cyrotor.Diagnostics.Assert(eventService != null);
            eventService.Notify(new EventTutorialPanelHidden(GetType().ToString(), this.Name, this));
        }

        yield return base.OnHide(instant);
    }
}
