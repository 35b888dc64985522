/*
 * Lets the player pick a technology from an embedded read-only TechnologyListPanel, created in
 * OnLoad under TechnologyListFrame. Binding and up/down navigation are forwarded to the list.
 * OnShow reads a client GameObject, a City and an InfiltrationAction by position and shows the
 * list for that city's empire. Selecting sends "ExecuteActionWithParameters" with
 * TechnologyLine.CurrentTechnology to the client GameObject and hides the panel. The Select button
 * is enabled only while a current technology exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TechnologyCopyModalPanel : GuiPlayerControllerModalPanel
{
    public override void Bind(Empire empire)
    {
        base.Bind(empire);
        this.technologyListPanel.Bind(this.Empire);
    }

    public override bool HandleDownRequest()
    {
        return this.technologyListPanel.HandleDownRequest();
    }

    public override bool HandleUpRequest()
    {
        return this.technologyListPanel.HandleUpRequest();
    }

    /// <summary>
    /// The list is unbound only when an empire is bound, before the base clears the binding.
    /// </summary>
    public override void Unbind()
    {
        if (this.Empire != null)
        {
            this.technologyListPanel.Unbind();
        }
        base.Unbind();
    }

    protected override IEnumerator OnHide(bool instant)
    {
        this.technologyListPanel.Hide(false);
        yield return base.OnHide(instant);
    }

    /// <summary>
    /// A double-click acts exactly like pressing Select.
    /// </summary>
    private void OnDoubleClickTechnologyLine()
    {
        this.OnSelectCB(null);
    }

    private void OnSelectCB(GameObject obj)
    {
        // Unity's SendMessage calls a method with that name on the components of the client
        // GameObject, passing the current technology.
        this.selectionValidatedClient.SendMessage("ExecuteActionWithParameters", TechnologyLine.CurrentTechnology);
        base.Hide(false);
    }

    private void OnToggleTechnologyLine()
    {
        this.SelectButton.Enable = (TechnologyLine.CurrentTechnology != null);
    }

    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        // The list is read-only here and has its own background hidden, so it sits inside this
        // panel's frame.
        this.technologyListPanel = GuiPanel.Instanciate<TechnologyListPanel>(this.TechnologyListFrame, this.TechnologyListPanelPrefab, "3TechnologyListPanel");
        this.technologyListPanel.ReadOnly = true;
        this.technologyListPanel.Background.Visible = false;
        yield break;
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);
        // Parameters are read by position: 0 is the client to notify, 1 is the city whose empire's
        // technologies are listed, and 2 is the infiltration action passed on to the list.
        if (parameters.Length > 0)
        {
            this.selectionValidatedClient = (parameters[0] as GameObject);
        }
        City city = null;
        if (parameters.Length > 1)
        {
            city = (parameters[1] as City);
        }
        if (parameters.Length > 2)
        {
            this.infiltrationActionParameters = (parameters[2] as InfiltrationAction);
        }
        this.technologyListPanel.Show(new object[]
        {
            city.Empire,
            base.gameObject,
            this.infiltrationActionParameters
        });
        this.technologyListPanel.RefreshContent();
        // Stays disabled until OnToggleTechnologyLine sees a current technology.
        this.SelectButton.Enable = false;
        yield break;
    }

    /// <summary>
    /// The list is unloaded and destroyed before the base unload, and the field is nulled so this
    /// runs once.
    /// </summary>
    protected override void OnUnload()
    {
        if (this.technologyListPanel != null)
        {
            this.technologyListPanel.Unload();
            UnityEngine.Object.Destroy(this.technologyListPanel);
            this.technologyListPanel = null;
        }
        base.OnUnload();
    }

    private void OnCancelCB(GameObject obj)
    {
        this.HandleCancelRequest();
    }

    /// <summary>
    /// Receives the selection message. It is set from the first show parameter.
    /// </summary>
    private GameObject selectionValidatedClient;

    private InfiltrationAction infiltrationActionParameters;

    private TechnologyListPanel technologyListPanel;

    public Transform TechnologyListPanelPrefab;

    public AgeTransform DockingPanel;

    public AgeTransform TechnologyListFrame;

    public AgeTransform SelectButton;

    public AgeTransform CancelButton;
}
