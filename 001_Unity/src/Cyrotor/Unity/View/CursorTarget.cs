namespace Cyrotor.Unity.View
{
	using System;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// Something in the world the mouse can point at (through its collider): the cursor service
	/// highlights it while the mouse is over it and the cursor accepts it, and selects it on a
	/// click; it tells of each change. Its tooltip is shown while it is highlighted.
	/// </summary>
	public class CursorTarget : Cyrotor.Unity.Framework.Behaviour
	{
		private bool highlighted;
		private bool selected;

		public event EventHandler<CursorTargetEventArgs> HighlightChanged;

		public event EventHandler<CursorTargetEventArgs> SelectionChanged;

		public bool Highlighted
		{
			get
			{
				return this.highlighted;
			}

			set
			{
				if (this.highlighted != value)
				{
					bool previouslyHighlighted = this.highlighted;
					this.highlighted = value;
					this.OnHighlightChanged(previouslyHighlighted, value);
					if (this.HighlightChanged != null)
					{
						this.HighlightChanged(this, new CursorTargetEventArgs(this));
					}
				}
			}
		}

		public bool Selected
		{
			get
			{
				return this.selected;
			}

			set
			{
				if (this.selected != value)
				{
					bool previouslySelected = this.selected;
					this.selected = value;
					this.OnSelectionChanged(previouslySelected, value);
					if (this.SelectionChanged != null)
					{
						this.SelectionChanged(this, new CursorTargetEventArgs(this));
					}
				}
			}
		}

		public virtual StaticString TooltipClass
		{
			get { return StaticString.Empty; }
		}

		public virtual string TooltipContent
		{
			get { return string.Empty; }
		}

		public virtual object TooltipContext
		{
			get { return null; }
		}

		/// <summary>
		/// Whether the target takes a highlight now.
		/// </summary>
		public virtual bool ValidateHighlight()
		{
			return this.enabled;
		}

		/// <summary>
		/// Whether the target takes a selection now.
		/// </summary>
		public virtual bool ValidateSelection()
		{
			return this.enabled;
		}

		/// <summary>
		/// Whether the ray hits the target's collider (or one of its children's), and how far.
		/// </summary>
		public bool Raycast(Ray ray, int layerMask, out float distance)
		{
			distance = float.MaxValue;
			bool hit = false;
			Collider[] colliders = this.GetComponentsInChildren<Collider>();
			for (int index = 0; index < colliders.Length; index++)
			{
				RaycastHit hitInfo;
				if (colliders[index].enabled && (layerMask & (1 << colliders[index].gameObject.layer)) != 0 && colliders[index].Raycast(ray, out hitInfo, float.MaxValue) && hitInfo.distance < distance)
				{
					distance = hitInfo.distance;
					hit = true;
				}
			}

			return hit;
		}

		protected virtual void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
		{
		}

		protected virtual void OnSelectionChanged(bool previouslySelected, bool selected)
		{
		}
	}
}
