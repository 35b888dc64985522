/*
 * Base cursor for actions performed by an army. The bool activation override splits into virtual
 * activate and deactivate methods. Activation takes the first parameter whose exact type is Army,
 * backs out if there is none, and subscribes to encounter changes. The cursor then closes once the
 * army enters an encounter. Deactivation unsubscribes and clears Army and ArmyAction.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Linq;
using UnityEngine;

public class ArmyActionWorldCursor : WorldCursor
{
	public Army Army
	{
		get;
		set;
	}

	public ArmyAction ArmyAction
	{
		get;
		set;
	}

	public ArmyActionWorldCursor()
	{
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		// The base receives an empty array; the parameters go only to the virtual overload.
		base.OnCursorActivate(activate, new object[0]);
		if (activate)
		{
			this.OnCursorActivate(parameters);
			return;
		}
		this.OnCursorDeactivate();
	}

	protected virtual void OnCursorActivate(params object[] parameters)
	{
		if (parameters != null)
		{
			this.Army = (parameters.FirstOrDefault((object iterator) => {
				if (iterator == null)
				{
					return false;
				}
				return iterator.GetType() == typeof(Army);
			}) as Army);
		}
		if (this.Army == null)
		{
			this.Back();
			return;
		}
		if (!(this.Army is IWorldPositionable))
		{
			this.Back();
			return;
		}
		this.Army.EncounterChange += new EventHandler<EventArgs>(this.Army_EncounterChange);
	}

	protected virtual void OnCursorDeactivate()
	{
		if (this.Army != null)
		{
			this.Army.EncounterChange -= new EventHandler<EventArgs>(this.Army_EncounterChange);
		}
		this.Army = null;
		this.ArmyAction = null;
	}

	private void Army_EncounterChange(object sender, EventArgs args)
	{
		if (this.Army.IsInEncounter)
		{
			this.Back();
		}
	}
}
