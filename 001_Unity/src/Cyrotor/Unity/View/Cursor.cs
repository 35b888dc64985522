namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// What the mouse does in the world while the cursor service has this cursor: which cursor
	/// targets it highlights and selects (those on its layers that it accepts), and what its
	/// clicks, presses, drags and releases do. The service initializes it once, then activates it
	/// with parameters and deactivates it as cursors change; a static cursor is kept when another
	/// one takes its place, any other is destroyed.
	/// </summary>
	public class Cursor : Cyrotor.Unity.Framework.Behaviour
	{
		public Cursor()
		{
			this.LayerMask = -1;
			this.AllowSelection = true;
		}

		public event EventHandler<CursorTargetMouseEventArgs> Click;

		public event EventHandler<CursorTargetSelectionChangeEventArgs> SelectionChanged;

		/// <summary>
		/// The layers whose cursor targets the cursor sees.
		/// </summary>
		public LayerMask LayerMask { get; set; }

		public bool IsStatic { get; protected set; }

		public bool IsActive { get; private set; }

		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Whether a left click selects the highlighted targets.
		/// </summary>
		public bool AllowSelection { get; protected set; }

		/// <summary>
		/// The parameters the cursor was activated with.
		/// </summary>
		public object[] Parameters { get; private set; }

		/// <summary>
		/// The cancel request (escape, right click); true if the cursor took it.
		/// </summary>
		public virtual bool HandleCancelRequest()
		{
			return false;
		}

		public virtual void LateUpdate()
		{
		}

		/// <summary>
		/// Whether the cursor highlights the target now.
		/// </summary>
		public virtual bool ValidateHighlight(CursorTarget cursorTarget)
		{
			return cursorTarget != null && cursorTarget.ValidateHighlight();
		}

		/// <summary>
		/// Whether the cursor selects the target now.
		/// </summary>
		public virtual bool ValidateSelection(CursorTarget cursorTarget)
		{
			return this.AllowSelection && cursorTarget != null && cursorTarget.ValidateSelection();
		}

		internal void Initialize()
		{
			if (!this.IsInitialized)
			{
				this.IsInitialized = true;
				this.OnCursorInitialize();
			}
		}

		internal void Activate(bool activate, object[] parameters)
		{
			this.OnCursorActivate(activate, parameters);
		}

		internal void MouseDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.OnCursorDown(mouseButton, cursorTargets);
		}

		internal void MouseDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.OnCursorDrag(mouseButton, cursorTargets);
		}

		internal void MouseUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.OnCursorUp(mouseButton, cursorTargets);
		}

		internal void MouseClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
			this.OnCursorClick(mouseButton, cursorTargets);
			if (this.Click != null)
			{
				this.Click(this, new CursorTargetMouseEventArgs(mouseButton, cursorTargets));
			}
		}

		internal void NotifyHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTargets)
		{
			this.OnHighlightChanged(cursorTargets, highlightedCursorTargets);
		}

		internal void NotifySelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTargets)
		{
			this.OnSelectionChanged(cursorTargets, selectedCursorTargets);
			if (this.SelectionChanged != null)
			{
				this.SelectionChanged(this, new CursorTargetSelectionChangeEventArgs(selectedCursorTargets));
			}
		}

		/// <summary>
		/// Runs once, before the cursor is first activated.
		/// </summary>
		protected virtual void OnCursorInitialize()
		{
		}

		/// <summary>
		/// The cursor is activated (with its parameters) or deactivated.
		/// </summary>
		protected virtual void OnCursorActivate(bool activate, params object[] parameters)
		{
			this.IsActive = activate;
			this.Parameters = activate ? parameters : null;
		}

		protected virtual void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorDrag(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
		}

		protected virtual void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
		{
		}

		/// <summary>
		/// The highlighted targets changed: the targets under the mouse, and those highlighted.
		/// </summary>
		protected virtual void OnHighlightChanged(CursorTarget[] cursorTargets, List<CursorTarget> highlightedCursorTarget)
		{
		}

		/// <summary>
		/// The selected targets changed: the targets clicked, and those selected.
		/// </summary>
		protected virtual void OnSelectionChanged(CursorTarget[] cursorTargets, List<CursorTarget> selectedCursorTarget)
		{
		}
	}
}
