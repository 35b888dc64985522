using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// One action that an army may take on what the player right-clicked, in the army action modal
/// panel: its icon and title, enabled when the army may take it now (the reason it may not is its
/// tooltip). Its button tells the panel ("OnArmyActionCB"), which runs the action.
/// </summary>
public class ArmyActionSelector : MonoBehaviour
{
	public AgeControlButton ActionButton;

	public AgePrimitiveImage ActionImage;

	public AgePrimitiveLabel ActionTitle;

	private List<StaticString> failures = new List<StaticString>();

	public Army Army { get; private set; }

	public ArmyAction ArmyAction { get; private set; }

	public int Index { get; private set; }

	/// <summary>
	/// Whether the army may take the action on the target now.
	/// </summary>
	public bool CanExecute { get; private set; }

	/// <summary>
	/// Why the army may not take the action (as CanExecute reported it).
	/// </summary>
	public IList<StaticString> Failures
	{
		get
		{
			return this.failures.AsReadOnly();
		}
	}

	public void Bind(Army army, ArmyAction armyAction, GameObject client, int index, IGameEntityWithWorldPosition target, IEnumerable<Unit> unitsSelection)
	{
		this.Army = army;
		this.ArmyAction = armyAction;
		this.Index = index;
		this.failures.Clear();
		this.CanExecute = army != null && armyAction != null && armyAction.CanExecute(army, ref this.failures, new object[]
		{
			target,
			unitsSelection
		});
		if (this.ActionButton != null)
		{
			this.ActionButton.OnActivateObject = client;
			this.ActionButton.OnActivateMethod = "OnArmyActionCB";
			this.ActionButton.AgeTransform.Enable = this.CanExecute;
		}
		ArmyActionButton.ShowAction(armyAction, this.failures, this.CanExecute, this.ActionImage, this.ActionTitle, (this.ActionButton != null) ? this.ActionButton.AgeTransform.AgeTooltip : null);
	}

	public void Unbind()
	{
		this.Army = null;
		this.ArmyAction = null;
		this.failures.Clear();
		this.CanExecute = false;
		if (this.ActionButton != null)
		{
			this.ActionButton.OnActivateObject = null;
			if (this.ActionButton.AgeTransform.AgeTooltip != null)
			{
				this.ActionButton.AgeTransform.AgeTooltip.ClientData = null;
			}
		}
	}
}
