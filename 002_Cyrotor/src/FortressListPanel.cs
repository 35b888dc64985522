/*
 * Lists the fortresses the bound empire occupies, one FortressLine per fortress, with their
 * selection toggles acting as a radio group around the static FortressLine.CurrentFortress. Bind
 * subscribes to the interior department's occupied-fortress changes, which refresh the list only
 * while the panel is visible. OnShow takes the current fortress and, optionally, a new selection
 * client from its parameters, then calls RefreshContent. RefreshContent copies the occupied
 * fortresses, rebinds a table child to each, arranges the children and then resyncs the toggles.
 * Hiding unbinds the lines but keeps the empire binding, which Unbind or a game unload drops.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// Lists the fortresses the bound empire occupies, for the player to choose one: one FortressLine
/// a fortress, the chosen one shared by every line (FortressLine.CurrentFortress), the lines
/// telling the selection client ("OnSelectFortress").
/// </summary>
public class FortressListPanel : GuiPanel
{
	public AgeTransform FortressesTable;

	public Transform FortressLinePrefab;

	private readonly List<Fortress> fortresses = new List<Fortress>();

	private GameObject selectionClient;

	private DepartmentOfTheInterior departmentOfTheInterior;

	public Empire Empire { get; private set; }

	/// <summary>
	/// The fortresses listed (as last refreshed).
	/// </summary>
	public IList<Fortress> Fortresses
	{
		get
		{
			return this.fortresses.AsReadOnly();
		}
	}

	public void Bind(Empire empire, GameObject client)
	{
		// Detaching the previous department first keeps a rebound panel from holding two
		// subscriptions.
		if (this.Empire != null)
		{
			this.Unbind();
		}
		this.Empire = empire;
		this.selectionClient = client;
		// A null empire leaves no department, so RefreshContent then lists no fortress.
		this.departmentOfTheInterior = (empire != null) ? empire.GetAgency<DepartmentOfTheInterior>() : null;
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.OccupiedFortressesCollectionChanged += this.DepartmentOfTheInterior_OccupiedFortressesCollectionChanged;
		}
	}

	public void Unbind()
	{
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.OccupiedFortressesCollectionChanged -= this.DepartmentOfTheInterior_OccupiedFortressesCollectionChanged;
		}
		this.UnbindLines();
		this.departmentOfTheInterior = null;
		this.Empire = null;
		this.fortresses.Clear();
	}

	/// <summary>
	/// Keeps the toggles acting as a radio group: only the line of the current fortress stays on.
	/// </summary>
	public void EnforceRadio()
	{
		if (this.FortressesTable == null)
		{
			return;
		}
		List<FortressLine> lines = this.FortressesTable.GetChildren<FortressLine>(true);
		for (int index = 0; index < lines.Count; index++)
		{
			if (lines[index].SelectionToggle != null)
			{
				// With CurrentFortress null, every toggle goes off.
				lines[index].SelectionToggle.State = (lines[index].Fortress == FortressLine.CurrentFortress);
			}
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		// The list is cleared before the department check, so an unbound panel reports no
		// fortress.
		this.fortresses.Clear();
		if (this.departmentOfTheInterior == null)
		{
			return;
		}
		this.fortresses.AddRange(this.departmentOfTheInterior.OccupiedFortresses);
		if (this.FortressesTable == null || this.FortressLinePrefab == null)
		{
			return;
		}
		this.FortressesTable.Height = 0f;
		this.FortressesTable.ReserveChildren(this.fortresses.Count, this.FortressLinePrefab, "FortressLine");
		this.FortressesTable.RefreshChildrenIList(this.fortresses, this.RefreshFortressLine, true, true);
		this.FortressesTable.ArrangeChildren();
		// EnforceRadio runs after the lines are rebound, so the toggles match the lines' new
		// fortresses.
		this.EnforceRadio();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// CurrentFortress is static, so clearing or setting it here changes the selection every
		// FortressLine compares against.
		FortressLine.CurrentFortress = (parameters != null && parameters.Length > 0) ? (parameters[0] as Fortress) : null;
		// Without a GameObject as second parameter, the client given to Bind stays.
		if (parameters != null && parameters.Length > 1 && parameters[1] is GameObject)
		{
			this.selectionClient = parameters[1] as GameObject;
		}
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Only the lines are unbound; the subscription stays and refreshes nothing until the panel
		// shows again.
		this.UnbindLines();
		yield return base.OnHide(instant);
	}

	protected override void OnUnloadGame(Cyrotor.Unity.Game.IGame game)
	{
		// Unbinding before the base unload detaches the handler from the department.
		this.Unbind();
		base.OnUnloadGame(game);
	}

	private void RefreshFortressLine(AgeTransform tableitem, Fortress fortress, int index)
	{
		FortressLine line = tableitem.GetComponent<FortressLine>();
		if (line != null)
		{
			line.Bind(fortress, this.Empire, this.selectionClient, false);
			line.RefreshContent();
		}
	}

	private void UnbindLines()
	{
		if (this.FortressesTable == null)
		{
			return;
		}
		List<FortressLine> lines = this.FortressesTable.GetChildren<FortressLine>(true);
		for (int index = 0; index < lines.Count; index++)
		{
			lines[index].Unbind();
		}
	}

	private void DepartmentOfTheInterior_OccupiedFortressesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Changes made while hidden are picked up by the refresh in OnShow.
		if (base.IsVisible)
		{
			this.RefreshContent();
		}
	}
}
