/*
 * Keeps one cursor component per cursor type on the manager's own game object and drives the
 * current cursor from Update each frame. FindHoveredCursorTargets rebuilds the hovered list, the
 * cursor's ValidateHighlight filters it into the highlight, and per-button press state decides
 * which of MouseDown, MouseDrag, MouseUp and MouseClick the cursor receives. SetHighlight and
 * SetSelection follow one pattern: skip when the lists match in order, unflag targets that dropped
 * out, copy the new list in, flag each new one, then announce. The service properties hand out
 * these same list instances, so callers see them change in place. Until BindServices has bound the
 * camera service, nothing is hovered.
 */
namespace Cyrotor.Unity.View
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The cursor service and the cursor target service. Each frame it finds the cursor targets
	/// under the mouse (on the current cursor's layers, unless the GUI covers the mouse), has the
	/// cursor highlight those it accepts, and gives it the mouse buttons: presses, drags,
	/// releases, and clicks (a release over the target pressed on), a left click selecting the
	/// highlighted targets the cursor accepts.
	/// </summary>
	public class CursorManager : Manager, ICursorService, ICursorTargetService
	{
		/// <summary>
		/// Cursor components already added, keyed by concrete type; a non-static cursor is removed
		/// and destroyed when a different type replaces it.
		/// </summary>
		private readonly Dictionary<Type, Cursor> cursors = new Dictionary<Type, Cursor>();
		private readonly List<CursorTarget> hoveredCursorTargets = new List<CursorTarget>();
		private readonly List<CursorTarget> highlightedCursorTargets = new List<CursorTarget>();
		private readonly List<CursorTarget> selectedCursorTargets = new List<CursorTarget>();
		/// <summary>
		/// Per button index 0 to 2 (as MouseButton), the hovered targets at press time; null means
		/// no press is tracked, so a press made while the GUI covers the mouse never produces a
		/// drag, release or click.
		/// </summary>
		private readonly CursorTarget[][] pressedCursorTargets = new CursorTarget[3][];
		/// <summary>
		/// Mouse position at press; a drag is reported only while the mouse is away from it.
		/// </summary>
		private readonly Vector3[] pressedPositions = new Vector3[3];
		private ICameraService cameraService;
		/// <summary>
		/// Set by Backup and consumed once by ChangeCursorBack, which clears both fields.
		/// </summary>
		private Type backupCursorType;
		private object[] backupParameters;

		public event EventHandler<CursorChangeEventArgs> CursorChanged;

		public event EventHandler<CursorTargetHighlightChangeEventArgs> CursorTargetHighlightChanged;

		public Cursor CurrentCursor { get; private set; }

		public List<CursorTarget> HoveredCursorTargets
		{
			get { return this.hoveredCursorTargets; }
		}

		public List<CursorTarget> HighlightedCursorTargets
		{
			get { return this.highlightedCursorTargets; }
		}

		public List<CursorTarget> SelectedCursorTargets
		{
			get { return this.selectedCursorTargets; }
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			Services.AddService<ICursorService>(this);
			Services.AddService<ICursorTargetService>(this);
			yield return this.BindService<ICameraService>(delegate(ICameraService service)
			{
				this.cameraService = service;
			});
		}

		public void ChangeCursor(Type cursorType = null, params object[] parameters)
		{
			Cursor lastCursor = this.CurrentCursor;
			if (lastCursor != null)
			{
				// Deactivated before the keep-or-destroy choice; a cursor of the same type is kept
				// and reactivated below, so changing to the current type restarts it with the new
				// parameters.
				lastCursor.Activate(false, null);
				if (!lastCursor.IsStatic && lastCursor.GetType() != cursorType)
				{
					this.cursors.Remove(lastCursor.GetType());
					UnityEngine.Object.Destroy(lastCursor);
				}
			}

			this.CurrentCursor = null;
			if (cursorType != null)
			{
				Cursor cursor;
				// The null test catches a component the engine has destroyed while the dictionary
				// still holds it.
				if (!this.cursors.TryGetValue(cursorType, out cursor) || cursor == null)
				{
					// An invalid type returns here with no current cursor and before CursorChanged
					// is raised.
					if (!typeof(Cursor).IsAssignableFrom(cursorType) || cursorType.IsAbstract)
					{
						Diagnostics.LogError("'{0}' is not a cursor.", cursorType);
						return;
					}

					cursor = (Cursor)this.gameObject.AddComponent(cursorType);
					this.cursors[cursorType] = cursor;
				}

				// Set before Initialize and Activate run, so anything they reach through the
				// service already sees the new cursor.
				this.CurrentCursor = cursor;
				cursor.Initialize();
				cursor.Activate(true, parameters ?? new object[0]);
			}

			if (this.CursorChanged != null)
			{
				this.CursorChanged(this, new CursorChangeEventArgs(lastCursor, this.CurrentCursor));
			}
		}

		public void Backup()
		{
			if (this.CurrentCursor != null)
			{
				this.backupCursorType = this.CurrentCursor.GetType();
				this.backupParameters = this.CurrentCursor.Parameters;
			}
		}

		public void ChangeCursorBack(Type defaultCursorType, params object[] defaultParameters)
		{
			// After Backup of cursor type A with parameters P, ChangeCursorBack(B, Q) goes to A
			// with P; a second call, the backup now cleared, goes to B with Q.
			Type cursorType = this.backupCursorType ?? defaultCursorType;
			object[] parameters = (this.backupCursorType != null) ? this.backupParameters : (defaultParameters ?? new object[0]);
			this.backupCursorType = null;
			this.backupParameters = null;
			this.ChangeCursor(cursorType, parameters);
		}

		public bool HandleCancelRequest()
		{
			return this.CurrentCursor != null && this.CurrentCursor.HandleCancelRequest();
		}

		public void Highlight(CursorTarget cursorTarget)
		{
			this.SetHighlight((cursorTarget != null) ? new List<CursorTarget> { cursorTarget } : new List<CursorTarget>());
		}

		public void Select(CursorTarget cursorTarget)
		{
			this.SetSelection(null, (cursorTarget != null) ? new List<CursorTarget> { cursorTarget } : new List<CursorTarget>());
		}

		protected override void Releasing()
		{
			// A null type deactivates the current cursor, destroys it unless static, and raises
			// CursorChanged with no current cursor, before the cache is emptied.
			this.ChangeCursor();
			this.cursors.Clear();
			base.Releasing();
		}

		protected virtual void Update()
		{
			Cursor cursor = this.CurrentCursor;
			this.FindHoveredCursorTargets(cursor);
			// The cursor callbacks get this array copy rather than the live list the service
			// exposes.
			CursorTarget[] hovered = this.hoveredCursorTargets.ToArray();
			if (cursor == null)
			{
				this.SetHighlight(new List<CursorTarget>());
				return;
			}

			// Keeps hover order, nearest first, which matters because SameTargets compares in
			// order.
			List<CursorTarget> highlighted = this.hoveredCursorTargets.FindAll(cursor.ValidateHighlight);
			if (!this.SameTargets(highlighted, this.highlightedCursorTargets))
			{
				this.SetHighlight(highlighted);
				cursor.NotifyHighlightChanged(hovered, this.highlightedCursorTargets);
			}

			// The loop stops once a callback has changed the current cursor, so a replaced cursor
			// gets no more button events this frame.
			for (int button = 0; button < this.pressedCursorTargets.Length && cursor == this.CurrentCursor; button++)
			{
				MouseButton mouseButton = (MouseButton)button;
				if (UnityEngine.Input.GetMouseButtonDown(button) && !AgeManager.IsMouseCovered)
				{
					this.pressedCursorTargets[button] = hovered;
					this.pressedPositions[button] = UnityEngine.Input.mousePosition;
					cursor.MouseDown(mouseButton, hovered);
				}
				else if (this.pressedCursorTargets[button] != null && UnityEngine.Input.GetMouseButton(button) && UnityEngine.Input.mousePosition != this.pressedPositions[button])
				{
					cursor.MouseDrag(mouseButton, hovered);
				}

				// Checked even after a press in the same frame, so a press and release within one
				// frame still count as a click.
				if (this.pressedCursorTargets[button] != null && UnityEngine.Input.GetMouseButtonUp(button))
				{
					CursorTarget[] pressed = this.pressedCursorTargets[button];
					this.pressedCursorTargets[button] = null;
					cursor.MouseUp(mouseButton, hovered);
					// Example: left pressed over [A, B] and released over [A, B] gives MouseUp
					// then a click; released over [B], or after MouseUp changed the cursor, gives
					// MouseUp only.
					if (cursor != this.CurrentCursor || !this.SameTargets(new List<CursorTarget>(pressed), this.hoveredCursorTargets))
					{
						continue;
					}

					if (mouseButton == MouseButton.Left && cursor.AllowSelection)
					{
						// The new selection comes from the highlighted targets the cursor accepts
						// for selection; the hovered targets go along as the ones clicked.
						this.SetSelection(hovered, this.highlightedCursorTargets.FindAll(cursor.ValidateSelection));
					}

					cursor.MouseClick(mouseButton, hovered);
				}
			}
		}

		/// <summary>
		/// The targets under the mouse on the cursor's layers, the nearest first.
		/// </summary>
		private void FindHoveredCursorTargets(Cursor cursor)
		{
			this.hoveredCursorTargets.Clear();
			Camera camera = (this.cameraService != null) ? this.cameraService.Camera : null;
			if (cursor == null || camera == null || AgeManager.IsMouseCovered)
			{
				return;
			}

			Ray ray = camera.ScreenPointToRay(UnityEngine.Input.mousePosition);
			List<KeyValuePair<float, CursorTarget>> hits = new List<KeyValuePair<float, CursorTarget>>();
			// Every cursor target found is ray-tested each frame; each reports its nearest hit
			// among its own enabled colliders on the cursor's layers.
			CursorTarget[] cursorTargets = UnityEngine.Object.FindObjectsOfType<CursorTarget>();
			for (int index = 0; index < cursorTargets.Length; index++)
			{
				float distance;
				if (cursorTargets[index].enabled && cursorTargets[index].Raycast(ray, cursor.LayerMask, out distance))
				{
					hits.Add(new KeyValuePair<float, CursorTarget>(distance, cursorTargets[index]));
				}
			}

			// Ascending distance, so index 0 is the nearest target.
			hits.Sort((left, right) => left.Key.CompareTo(right.Key));
			for (int index = 0; index < hits.Count; index++)
			{
				this.hoveredCursorTargets.Add(hits[index].Value);
			}
		}

		private void SetHighlight(List<CursorTarget> highlighted)
		{
			if (this.SameTargets(highlighted, this.highlightedCursorTargets))
			{
				return;
			}

			for (int index = 0; index < this.highlightedCursorTargets.Count; index++)
			{
				// Only targets leaving the set are unflagged, so one kept in both lists never sees
				// Highlighted go false then true; the null test skips destroyed targets.
				if (this.highlightedCursorTargets[index] != null && !highlighted.Contains(this.highlightedCursorTargets[index]))
				{
					this.highlightedCursorTargets[index].Highlighted = false;
				}
			}

			this.highlightedCursorTargets.Clear();
			this.highlightedCursorTargets.AddRange(highlighted);
			for (int index = 0; index < highlighted.Count; index++)
			{
				highlighted[index].Highlighted = true;
			}

			if (this.CursorTargetHighlightChanged != null)
			{
				this.CursorTargetHighlightChanged(this, new CursorTargetHighlightChangeEventArgs(this.highlightedCursorTargets));
			}
		}

		private void SetSelection(CursorTarget[] cursorTargets, List<CursorTarget> selected)
		{
			if (this.SameTargets(selected, this.selectedCursorTargets))
			{
				return;
			}

			for (int index = 0; index < this.selectedCursorTargets.Count; index++)
			{
				if (this.selectedCursorTargets[index] != null && !selected.Contains(this.selectedCursorTargets[index]))
				{
					this.selectedCursorTargets[index].Selected = false;
				}
			}

			this.selectedCursorTargets.Clear();
			this.selectedCursorTargets.AddRange(selected);
			for (int index = 0; index < selected.Count; index++)
			{
				selected[index].Selected = true;
			}

			if (this.CurrentCursor != null)
			{
				// With no clicked targets, as from Select, the new selection itself is passed as
				// the targets acted on.
				this.CurrentCursor.NotifySelectionChanged(cursorTargets ?? selected.ToArray(), this.selectedCursorTargets);
			}
		}

		/// <summary>
		/// Order-sensitive: [A, B] and [B, A] differ, so a reordered list still counts as a change
		/// and raises the events.
		/// </summary>
		private bool SameTargets(List<CursorTarget> left, List<CursorTarget> right)
		{
			if (left.Count != right.Count)
			{
				return false;
			}

			for (int index = 0; index < left.Count; index++)
			{
				if (left[index] != right[index])
				{
					return false;
				}
			}

			return true;
		}
	}
}
