/*
 * A modal panel lists the actions an army can take against a right-clicked target and runs the one
 * the player picks. OnShow reads the army, the target, an optional unit selection and an optional
 * destination from its parameters. It then binds the army and calls RefreshContent, which rebuilds
 * the table of action rows. While an army is bound, its move-stop event refreshes the list;
 * unbinding or hiding detaches that handler and unbinds the rows. A click on a row opens a war
 * declaration, posts a go-to-and-execute order or executes the action directly, and then hides the
 * panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class ArmyActionModalPanel : GuiModalPanel
{
	public ArmyActionModalPanel()
	{
	}

	public Army Army
	{
		get
		{
			return this.army;
		}
		// Moves the move-stop subscription from the old army to the new one, so only the bound
		// army can trigger a refresh.
		private set
		{
			if (this.army != null)
			{
				this.army.Army_OnMoveStop -= this.Army_OnMoveStop;
			}
			this.army = value;
			if (this.army != null)
			{
				this.army.Army_OnMoveStop += this.Army_OnMoveStop;
			}
		}
	}

	public AgeTransform ArmyActionsTable;

	public Transform ArmyActionSelectorPrefab;

	public ButtonAligner CancelButtonAligner;

	private Army army;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	private IDatabase<ArmyAction> armyActionDatabase;

	private List<ArmyAction> allArmyActions;

	private List<ArmyAction> availableActions = new List<ArmyAction>();

	private List<StaticString> failures = new List<StaticString>();

	private AgeTransform.RefreshTableItem<ArmyAction> armyActionRefreshDelegate;

	private IGameEntityWithWorldPosition rightClickTarget;

	private WorldPosition destination;

	private IEnumerable<Unit> unitsSelection;

	public void Bind(Army army)
	{
		// Unbinding first detaches the previous army's handler and clears its rows before the new
		// army is attached.
		this.Unbind();
		this.Army = army;
	}

	public List<ArmyAction> CheckForArmyActionsAvailability(Army army, IGameEntityWithWorldPosition target, WorldPosition destination)
	{
		// The returned list is the shared field, so its contents are replaced on the next call.
		// The database is fetched lazily here too, in case this runs before OnLoadGame.
		this.availableActions.Clear();
		if (this.armyActionDatabase == null)
		{
			this.armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);
			Diagnostics.Assert(this.armyActionDatabase != null);
		}
		if (this.allArmyActions == null)
		{
			this.allArmyActions = new List<ArmyAction>(this.armyActionDatabase.GetValues());
		}
		for (int index = 0; index < this.allArmyActions.Count; index++)
		{
			this.failures.Clear();
			// The target and unit selection go in as a parameter array, the same shape Execute
			// receives later. The failures list is cleared and reused for each action.
			if (!this.allArmyActions[index].CanExecute(army, ref this.failures, new object[] { target, this.unitsSelection }))
			{
				// A failing action is still listed unless one of its failure reasons is
				// NoCanDoWhileHidden. An action that fails for any other reason stays in the
				// table.
				if (!this.failures.Contains(ArmyAction.NoCanDoWhileHidden))
				{
					this.availableActions.Add(this.allArmyActions[index]);
				}
			}
			else
			{
				this.availableActions.Add(this.allArmyActions[index]);
			}
		}
		return this.availableActions;
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		this.CheckForArmyActionsAvailability(this.Army, this.rightClickTarget, this.destination);
		// Makes sure the table has at least one row per available action before the rows are
		// refreshed.
		this.ArmyActionsTable.ReserveChildren(this.availableActions.Count, this.ArmyActionSelectorPrefab, "Action");
		this.ArmyActionsTable.RefreshChildrenIList<ArmyAction>(this.availableActions, this.armyActionRefreshDelegate, true, true);
		// Width is reset so ArrangeChildren computes it from the rows. The left offset of minus
		// half the width then centres the table: a width of 300 gives an offset of -150.
		this.ArmyActionsTable.Width = 0f;
		this.ArmyActionsTable.ArrangeChildren();
		this.ArmyActionsTable.PixelOffsetLeft = -0.5f * this.ArmyActionsTable.Width;
		// Rows past the current count are left over from an earlier, longer list, so they are
		// unbound.
		for (int index = this.availableActions.Count; index < this.ArmyActionsTable.GetChildren().Count; index++)
		{
			this.ArmyActionsTable.GetChildren()[index].GetComponent<ArmyActionSelector>().Unbind();
		}
	}

	public void Unbind()
	{
		// Does nothing when no army is bound, so the rows are not touched twice.
		if (this.Army != null)
		{
			this.Army = null;
			for (int index = 0; index < this.ArmyActionsTable.GetChildren().Count; index++)
			{
				this.ArmyActionsTable.GetChildren()[index].GetComponent<ArmyActionSelector>().Unbind();
			}
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Detaches the army handler before the base hide runs, so a later move stop cannot refresh
		// a hidden panel.
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.CancelButtonAligner.Align();
	}

	protected override IEnumerator OnLoadGame()
	{
		yield return base.OnLoadGame();
		// Row refresh delegate, created once per loaded game and cleared in OnUnloadGame.
		this.armyActionRefreshDelegate = new AgeTransform.RefreshTableItem<ArmyAction>(this.ArmyActionRefresh);
		this.playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		Diagnostics.Assert(this.playerControllerRepositoryService != null);
		if (this.armyActionDatabase == null)
		{
			this.armyActionDatabase = Databases.GetDatabase<ArmyAction>(false);
			Diagnostics.Assert(this.armyActionDatabase != null);
		}
		if (this.allArmyActions == null)
		{
			this.allArmyActions = new List<ArmyAction>(this.armyActionDatabase.GetValues());
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Expected parameters: [0] Army, [1] target, [2] optional units, [3] optional
		// WorldPosition. A target that is not an IGameEntityWithWorldPosition becomes null after
		// the cast.
		Diagnostics.Assert(parameters.Length >= 1 && parameters[0] is Army, "Invalid parameters when showing ArmyActionModalPanel");
		Diagnostics.Assert(parameters.Length >= 2 && parameters[1] is IWorldPositionable, "Invalid parameters when showing ArmyActionModalPanel");
		this.rightClickTarget = parameters[1] as IGameEntityWithWorldPosition;
		this.unitsSelection = ((parameters.Length >= 3) ? (parameters[2] as IEnumerable<Unit>) : null);
		// Reset so a destination from an earlier show does not carry over.
		this.destination = WorldPosition.Invalid;
		if (parameters.Length >= 4)
		{
			this.destination = (WorldPosition)parameters[3];
		}
		// The army is bound before RefreshContent, which reads it.
		this.Bind(parameters[0] as Army);
		this.RefreshContent();
	}

	protected override void OnUnloadGame(IGame game)
	{
		this.playerControllerRepositoryService = null;
		this.armyActionRefreshDelegate = null;
		this.ArmyActionsTable.DestroyAllChildren();
		base.OnUnloadGame(game);
	}

	private void Army_OnMoveStop(object sender, EventArgs e)
	{
		this.RefreshContent();
	}

	private void OnArmyActionCB(GameObject obj)
	{
		// Finds the row whose button is the clicked object.
		List<ArmyActionSelector> selectors = this.ArmyActionsTable.GetChildren<ArmyActionSelector>(true);
		for (int index = 0; index < selectors.Count; index++)
		{
			if (selectors[index].ActionButton == obj.GetComponent<AgeControlButton>())
			{
				if (selectors[index].ArmyAction is ArmyAction_Attack || selectors[index].ArmyAction is FleetAction_Attack)
				{
					DepartmentOfForeignAffairs departmentOfForeignAffairs = this.Army.Empire.GetAgency<DepartmentOfForeignAffairs>();
					Diagnostics.Assert(departmentOfForeignAffairs != null);
					// Privateers skip the diplomacy check. Otherwise the owning empire of the
					// target is looked up by type, and a war declaration is offered only for a
					// major empire. The loop then breaks without executing, and the panel still
					// hides.
					if (!this.Army.IsPrivateers && !departmentOfForeignAffairs.CanAttack(this.rightClickTarget))
					{
						Empire targetEmpire = null;
						if (this.rightClickTarget is Army)
						{
							targetEmpire = (this.rightClickTarget as Army).Empire;
						}
						else if (this.rightClickTarget is District)
						{
							targetEmpire = (this.rightClickTarget as District).Empire;
						}
						else if (this.rightClickTarget is City)
						{
							targetEmpire = (this.rightClickTarget as City).Empire;
						}
						else if (this.rightClickTarget is Village)
						{
							// For villages the Converter counts as the owner, and for fortresses
							// the Occupant.
							targetEmpire = (this.rightClickTarget as Village).Converter;
						}
						else if (this.rightClickTarget is Fortress)
						{
							targetEmpire = (this.rightClickTarget as Fortress).Occupant;
						}
						else if (this.rightClickTarget is Camp)
						{
							targetEmpire = (this.rightClickTarget as Camp).Empire;
						}
						if (targetEmpire is MajorEmpire)
						{
							IGuiService guiService = Services.GetService<IGuiService>();
							guiService.GetGuiPanel<WarDeclarationModalPanel>().Show(new object[] { targetEmpire, "Attack" });
						}
						break;
					}
				}
				// With a valid destination, the action is queued as an order posted through the
				// client. The target GUID is Zero when there is no target.
				if (this.destination.IsValid)
				{
					GameEntityGUID targetGUID = GameEntityGUID.Zero;
					if (this.rightClickTarget != null)
					{
						targetGUID = this.rightClickTarget.GUID;
					}
					OrderGoToAndExecute order = new OrderGoToAndExecute(this.Army.Empire.Index, this.Army.GUID, selectors[index].ArmyAction.Name, this.destination, targetGUID);
					this.Army.Empire.PlayerControllers.Client.PostOrder(order);
				}
				else
				{
					selectors[index].ArmyAction.Execute(this.Army, this.Army.Empire.PlayerControllers.Client, new object[] { this.rightClickTarget, this.unitsSelection });
				}
				break;
			}
		}
		// Runs even when no row matched, so every click closes the panel.
		this.Hide(false);
	}

	private void OnCancelCB(GameObject obj)
	{
		this.Hide(false);
	}

	private void ArmyActionRefresh(AgeTransform tableitem, ArmyAction armyAction, int index)
	{
		// Binds each row to the current army, its action, this panel's object and the stored
		// target and selection.
		ArmyActionSelector selector = tableitem.GetComponent<ArmyActionSelector>();
		selector.Bind(this.Army, armyAction, base.gameObject, index, this.rightClickTarget, this.unitsSelection);
	}
}
