/*
 * Shows a modal list of the bound empire's armies and reports the chosen army to a GameObject
 * supplied by the caller. OnLoad builds an embedded read-only army list, and Bind attaches that
 * list and the defense agency to the empire. OnShow takes the client object and an optional
 * context string that sets which armies the list disables. The Select button is off at each show
 * and after any change to the army collection, and comes back on when a line is toggled.
 * Selecting, or double-clicking a line, sends the current army to the client and hides the panel.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.ComponentModel;
using UnityEngine;

public class ArmySelectionModalPanel : GuiPlayerControllerModalPanel
{
	public Transform ArmyListPanelPrefab;

	public AgeTransform DockingPanel;

	public AgeTransform ArmyListFrame;

	public AgeTransform SelectButton;

	public AgeTransform CancelButton;

	private GameObject selectionValidatedClient;

	private ArmyListPanel armyListPanel;

	private DepartmentOfDefense departmentOfDefense;

	public ArmySelectionModalPanel()
	{
	}

	public override void Bind(Empire empire)
	{
		base.Bind(empire);
		// Uses the armyListPanel that OnLoad creates; the handler subscribed here is removed again
		// in Unbind.
		this.departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
		this.departmentOfDefense.ArmiesCollectionChange += new CollectionChangeEventHandler(this.ArmySelectionModalPanel_ArmiesCollectionChanged);
		this.armyListPanel.Bind(base.Empire);
	}

	public override bool HandleDownRequest()
	{
		return this.armyListPanel.HandleDownRequest();
	}

	public override bool HandleUpRequest()
	{
		return this.armyListPanel.HandleUpRequest();
	}

	public override void Unbind()
	{
		// When no empire is bound, the list and agency are left alone and only the base unbind
		// runs.
		if (base.Empire != null)
		{
			this.armyListPanel.Unbind();
			if (this.departmentOfDefense != null)
			{
				this.departmentOfDefense.ArmiesCollectionChange -= new CollectionChangeEventHandler(this.ArmySelectionModalPanel_ArmiesCollectionChanged);
				this.departmentOfDefense = null;
			}
		}
		base.Unbind();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		this.armyListPanel.Hide(false);
		// Clears these two filters so that a later show without a context string does not keep
		// them.
		this.armyListPanel.DisableArmiesWithoutSlotLeft = false;
		this.armyListPanel.DisableArmiesWithLockedHeroAssigned = false;
		yield return base.OnHide(instant);
		yield break;
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.armyListPanel = GuiPanel.Instanciate<ArmyListPanel>(this.ArmyListFrame, this.ArmyListPanelPrefab, "3ArmyListPanel");
		this.armyListPanel.ReadOnly = true;
		this.armyListPanel.TitleGroup.Visible = false;
		this.armyListPanel.Background.Visible = false;
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// parameters[0] is the GameObject that receives the result, and parameters[1] is the
		// context. "UnitTransfer" disables armies with no slot left, in an encounter, or
		// catspawed. "HeroAssignement" disables besieged, in-encounter, catspawed, locked-hero and
		// non-accepting armies. Any other string clears all six filters.
		if (parameters.Length > 0)
		{
			this.selectionValidatedClient = parameters[0] as GameObject;
		}
		if (parameters.Length > 1)
		{
			string context = parameters[1] as string;
			this.armyListPanel.DisableArmiesWithoutSlotLeft = (context == "UnitTransfer");
			this.armyListPanel.DisableArmiesBeingBesieged = (context == "HeroAssignement");
			this.armyListPanel.DisableArmiesWithLockedHeroAssigned = (context == "HeroAssignement");
			this.armyListPanel.DisableArmiesThatDoNotAcceptHeroAssignments = (context == "HeroAssignement");
			this.armyListPanel.DisableArmiesInEncounter = (context == "UnitTransfer" || context == "HeroAssignement");
			this.armyListPanel.DisableCatspawedArmies = (context == "UnitTransfer" || context == "HeroAssignement");
		}
		this.armyListPanel.Show(new object[]
		{
			null,
			base.gameObject
		});
		this.armyListPanel.RefreshContent();
		// Nothing is toggled yet, so Select stays off until OnToggleArmyLine runs.
		this.SelectButton.Enable = false;
		yield break;
	}

	protected override void OnUnload()
	{
		if (this.armyListPanel != null)
		{
			this.armyListPanel.Unload();
			UnityEngine.Object.Destroy(this.armyListPanel);
			this.armyListPanel = null;
		}
		base.OnUnload();
	}

	private void ArmySelectionModalPanel_ArmiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// After the army set changes, a line must be toggled again before Select works.
		this.SelectButton.Enable = false;
	}

	private void OnDoubleClickArmyLine()
	{
		this.OnSelectCB(null);
	}

	private void OnSelectCB(GameObject obj)
	{
		// Unity's SendMessage calls ValidateArmyChoice on the client's components with
		// ArmyLine.CurrentArmy. The client must have been passed to OnShow.
		this.selectionValidatedClient.SendMessage("ValidateArmyChoice", ArmyLine.CurrentArmy);
		base.Hide(false);
	}

	private void OnToggleArmyLine()
	{
		this.SelectButton.Enable = true;
		this.armyListPanel.EnforceRadio();
	}

	private void OnCancelCB(GameObject obj)
	{
		this.HandleCancelRequest();
	}
}
