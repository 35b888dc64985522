/*
 * Chooses the mouse cursor from a list of string keys that other code adds and removes, such as a
 * key added while the mouse is covered. Any key change marks the state dirty; the next Update
 * loads the MouseCursorRule database the first time, and later dirty frames pick the
 * highest-priority rule whose Valid check accepts the current keys and ask the GUI service to show
 * its cursor. Binding also registers this object as the mouse cursor service, and ending or
 * leaving a game clears cursor targets.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


public class CursorManager : Cyrotor.Unity.View.CursorManager, IService, IMouseCursorService
{
	public IGameService GameService { get; private set; }

	#region Private fields.
	/// <summary>
	/// Active cursor keys, each expected at most once, which AddKey asserts.
	/// </summary>
	private List<StaticString> keys;

	private IDatabase<MouseCursorRule> mouseCursorRuleDatabase;
	private MouseCursorRule[] mouseCursorRules;
	private MouseCursorRule currentMouseCursorRule;
	private IGuiService guiService;

	/// <summary>
	/// Set on every key change; each Update while it is set loads or resolves the cursor.
	/// </summary>
	private bool dirty;
	private bool lastTurnAgeManagerIsMouseCovered;
	private bool verbose;
	#endregion

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();

		yield return base.BindService<IGameService>(delegate(IGameService service)
		{
			this.GameService = service;
		});

		yield return base.BindService<IGuiService>(delegate(IGuiService service)
		{
			this.guiService = service;
		});

		this.GameService.GameChange += this.GameService_GameChange;

		Cyrotor.Unity.Framework.Services.AddService<IMouseCursorService>(this);

		// Starting dirty makes the first Update load the rules.
		this.dirty = true;
		this.keys = new List<StaticString>();
	}

	public void AddKey(StaticString key)
	{
		Diagnostics.Assert(!this.ContainsKey(key));
		this.keys.Add(key);
		this.dirty = true;
	}

	public void RemoveKey(StaticString key)
	{
		for (int i = 0; i < this.keys.Count; i++)
		{
			if (this.keys[i] == key)
			{
				this.keys.RemoveAt(i);
				this.dirty = true;
				return;
			}
		}
		// Removing a key that is not present asserts.
		Diagnostics.Assert(false);
	}

	protected override void Update()
	{
		base.Update();

		// Keys change only on a transition of AgeManager.IsMouseCovered, so the MouseCovered key
		// is added and removed once per covering.
		bool isMouseCovered = AgeManager.IsMouseCovered;
		if (this.lastTurnAgeManagerIsMouseCovered != isMouseCovered)
		{
			if (isMouseCovered)
			{
				AddKey("MouseCovered");
			}
			else
			{
				RemoveKey("MouseCovered");
			}

			this.lastTurnAgeManagerIsMouseCovered = isMouseCovered;
		}

		if (this.dirty)
		{
			// Loading and resolving run on separate frames: dirty stays set after LoadMouseRules,
			// so the next Update resolves; with no database the load is retried on each dirty
			// frame.
			if (this.mouseCursorRules == null)
			{
				this.LoadMouseRules();
			}
			else
			{
				this.ResolveMouseCursor();
			}
		}
	}

	protected override void Releasing()
	{
		if (this.GameService != null)
		{
			this.GameService.GameChange -= this.GameService_GameChange;
			this.GameService = null;
		}

		base.Releasing();
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
		switch (e.Action)
		{
			// Ending or leaving a game resets the cursor, deselects and clears the highlighted,
			// hovered and selected target collections.
			case GameChangeAction.GameEnding:
			case GameChangeAction.GameLeave:
				{
					this.ChangeCursor();
					this.Select(null);
					this.HighlightedCursorTargets.Clear();
					this.HoveredCursorTargets.Clear();
					this.SelectedCursorTargets.Clear();
				}
				break;
		}
	}

	private void LoadMouseRules()
	{
		this.mouseCursorRuleDatabase = Databases.GetDatabase<MouseCursorRule>(false);

		if (this.mouseCursorRuleDatabase != null)
		{
			Diagnostics.Log("CursorManager.LoadMouseRules");
			Diagnostics.Assert(this.mouseCursorRuleDatabase != null);

			this.mouseCursorRules = this.mouseCursorRuleDatabase.GetValues();
			for (int i = 0; i < this.mouseCursorRules.Length; i++)
			{
				// Each rule's Load runs here, before ResolveMouseCursor checks any rule.
				this.mouseCursorRules[i].Load();
			}

			Diagnostics.Log("CursorManager.LoadMouseRules success with {0} rules", this.mouseCursorRules.Length);
		}
	}

	private void ResolveMouseCursor()
	{
		int bestPriority = int.MinValue;
		MouseCursorRule mouseCursorRule = null;

		if (this.mouseCursorRules != null)
		{
			// Find rule
			for (int i = 0; i < this.mouseCursorRules.Length; i++)
			{
				// Strict greater-than keeps the earliest rule among equal priorities; e.g. valid
				// rules with priorities 1, 5 and 5 select the second.
				if (this.mouseCursorRules[i].Priority > bestPriority && this.mouseCursorRules[i].Valid(this.keys))
				{
					mouseCursorRule = this.mouseCursorRules[i];
					bestPriority = mouseCursorRule.Priority;
				}
			}

			// Set cursor
			Diagnostics.Assert(mouseCursorRule != null);
			if (this.currentMouseCursorRule != mouseCursorRule)
			{
				// dirty is cleared only when the GUI accepts the cursor or the rule is unchanged,
				// so a refused change is retried every frame.
				bool success = this.guiService.ChangeMouseCursor(mouseCursorRule.GuiCursorNameStaticString);
				if (success)
				{
					this.currentMouseCursorRule = mouseCursorRule;
					if (this.verbose)
					{
						Diagnostics.Log("MouseCursorManager.Changing currentMouseCursorRule : {0}", (mouseCursorRule == null) ? "null" : mouseCursorRule.Name.ToString());
					}
					this.dirty = false;
				}
			}
			else
			{
				this.dirty = false;
			}
		}
	}

	private bool ContainsKey(StaticString key)
	{
		return this.keys.Contains(key);
	}

	private int IndexOfKey(StaticString key)
	{
		return this.keys.IndexOf(key);
	}
}
