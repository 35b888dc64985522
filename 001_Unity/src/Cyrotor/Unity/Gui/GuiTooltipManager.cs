namespace Cyrotor.Unity.Gui
{
	using System;
	using System.Collections;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The tooltip service. A tooltip class names the tooltip panel of the GUI scene that shows it;
	/// the panel is shown with the content and the context as its parameters, after the delay, and
	/// placed beside its anchor (or under the mouse). Each frame the element under the mouse shows
	/// its own tooltip (AgeTooltip), and leaving it hides it.
	/// </summary>
	public class GuiTooltipManager : Manager, IGuiTooltipService
	{
		/// <summary>
		/// The distance in pixels between the mouse (or the anchor) and the tooltip.
		/// </summary>
		public float Offset = 16f;

		private AgeTooltip hoveredTooltip;
		private string shownClass;
		private string shownContent;
		private object shownContext;
		private AgeTransform shownAnchor;
		private AgeTooltipAnchorMode shownAnchorMode;
		private float showTime;

		public GuiPanel CurrentTooltip { get; private set; }

		protected IGuiService GuiService { get; private set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			yield return this.BindService<IGuiService>(delegate(IGuiService service)
			{
				this.GuiService = service;
			});

			this.GuiService.GuiSceneStateChange += this.GuiService_GuiSceneStateChange;
			if (this.GuiService.LastGuiSceneState == GuiSceneStateChangedEventArgs.GuiSceneState.Loaded)
			{
				this.OnGuiSceneLoaded();
			}

			Services.AddService<IGuiTooltipService>(this);

			// The game's own tooltip contract, when its manager has one, is served by the same one.
			foreach (Type contract in this.GetType().GetInterfaces())
			{
				if (contract != typeof(IGuiTooltipService) && typeof(IGuiTooltipService).IsAssignableFrom(contract))
				{
					typeof(Services).GetMethod("AddService").MakeGenericMethod(contract).Invoke(null, new object[] { this });
				}
			}
		}

		public void ShowTooltip(StaticString tooltipClass, string content, object context, float delay = 0f, bool forceRefresh = false)
		{
			this.ShowTooltip(tooltipClass, content, context, null, AgeTooltipAnchorMode.FreeFollowMouse, delay, forceRefresh);
		}

		/// <summary>
		/// Shows the tooltip of the class; the one shown already is left as it is unless it is
		/// another one or forceRefresh asks for it again.
		/// </summary>
		public void ShowTooltip(StaticString tooltipClass, string content, object context, AgeTransform anchor, AgeTooltipAnchorMode anchorMode, float delay = 0f, bool forceRefresh = false)
		{
			string className = (tooltipClass != null) ? tooltipClass.ToString() : null;
			if (string.IsNullOrEmpty(className))
			{
				this.HideTooltip();
				return;
			}

			if (!forceRefresh && this.CurrentTooltip != null && this.shownClass == className && this.shownContent == content && object.Equals(this.shownContext, context))
			{
				return;
			}

			GuiPanel tooltip;
			if (this.GuiService == null || !this.GuiService.TryGetGuiPanelByName(className, out tooltip))
			{
				this.HideTooltip();
				return;
			}

			if (this.CurrentTooltip != null && this.CurrentTooltip != tooltip)
			{
				this.CurrentTooltip.Hide(true);
			}

			this.CurrentTooltip = tooltip;
			this.shownClass = className;
			this.shownContent = content;
			this.shownContext = context;
			this.shownAnchor = anchor;
			this.shownAnchorMode = anchorMode;
			this.showTime = Time.realtimeSinceStartup + Mathf.Max(0f, delay);
			if (delay <= 0f)
			{
				this.ShowCurrentTooltip();
			}
		}

		public void HideTooltip()
		{
			if (this.CurrentTooltip != null)
			{
				this.CurrentTooltip.Hide(true);
			}

			this.CurrentTooltip = null;
			this.shownClass = null;
			this.shownContent = null;
			this.shownContext = null;
			this.shownAnchor = null;
		}

		protected virtual void OnGuiSceneLoaded()
		{
		}

		protected virtual void OnGuiSceneUnloaded()
		{
			this.HideTooltip();
			this.hoveredTooltip = null;
		}

		protected override void Releasing()
		{
			if (this.GuiService != null)
			{
				this.GuiService.GuiSceneStateChange -= this.GuiService_GuiSceneStateChange;
			}

			this.HideTooltip();
			base.Releasing();
		}

		protected virtual void Update()
		{
			this.UpdateHoveredTooltip();
			if (this.CurrentTooltip == null)
			{
				return;
			}

			if (!this.CurrentTooltip.IsVisible && Time.realtimeSinceStartup >= this.showTime)
			{
				this.ShowCurrentTooltip();
			}
			else if (this.CurrentTooltip.IsVisible)
			{
				this.PlaceCurrentTooltip();
			}
		}

		/// <summary>
		/// The element under the mouse shows its tooltip; once the mouse leaves it, it is hidden.
		/// </summary>
		private void UpdateHoveredTooltip()
		{
			AgeTooltip hovered = null;
			if (AgeManager.Instance != null)
			{
				for (AgeTransform current = AgeManager.Instance.OverrolledTransform; current != null && hovered == null; current = current.GetParent())
				{
					AgeTooltip ageTooltip = current.GetComponent<AgeTooltip>();
					if (ageTooltip != null && ageTooltip.enabled && !string.IsNullOrEmpty(ageTooltip.Class))
					{
						hovered = ageTooltip;
					}
				}
			}

			if (hovered == this.hoveredTooltip)
			{
				return;
			}

			bool wasShowingHovered = this.hoveredTooltip != null && this.CurrentTooltip != null && this.shownClass == this.hoveredTooltip.Class;
			this.hoveredTooltip = hovered;
			if (hovered != null)
			{
				this.ShowTooltip(hovered.Class, hovered.Content, hovered.ClientData, hovered.Anchor ?? hovered.GetComponent<AgeTransform>(), hovered.AnchorMode, 0f, true);
			}
			else if (wasShowingHovered)
			{
				this.HideTooltip();
			}
		}

		private void ShowCurrentTooltip()
		{
			this.CurrentTooltip.Show(this.shownContent, this.shownContext);
			this.PlaceCurrentTooltip();
		}

		/// <summary>
		/// Puts the tooltip beside its anchor (right of it, or left where the screen ends), or
		/// under the mouse, inside the screen.
		/// </summary>
		private void PlaceCurrentTooltip()
		{
			AgeTransform tooltipTransform = this.CurrentTooltip.AgeTransform;
			if (tooltipTransform == null)
			{
				return;
			}

			float x;
			float y;
			if (this.shownAnchor != null && (this.shownAnchorMode & AgeTooltipAnchorMode.FreeFollowMouse) == 0)
			{
				Rect anchor;
				this.shownAnchor.ComputeGlobalPosition(out anchor);
				x = anchor.xMax + this.Offset;
				y = anchor.yMin;
				if ((this.shownAnchorMode & (AgeTooltipAnchorMode.Left | AgeTooltipAnchorMode.RIGHT_TOP_TO_LEFT | AgeTooltipAnchorMode.RIGHT_TOP_TO_LEFT_TOP)) != 0 || x + tooltipTransform.Width > Screen.width)
				{
					x = anchor.xMin - this.Offset - tooltipTransform.Width;
				}
			}
			else
			{
				Vector2 cursor = (AgeManager.Instance != null) ? AgeManager.Instance.Cursor : Vector2.zero;
				x = cursor.x + this.Offset;
				y = cursor.y + this.Offset;
				if (x + tooltipTransform.Width > Screen.width)
				{
					x = cursor.x - this.Offset - tooltipTransform.Width;
				}
			}

			Rect parent = new Rect(0f, 0f, 0f, 0f);
			AgeTransform parentTransform = tooltipTransform.GetParent();
			if (parentTransform != null)
			{
				parentTransform.ComputeGlobalPosition(out parent);
			}

			x = Mathf.Clamp(x, 0f, Mathf.Max(0f, Screen.width - tooltipTransform.Width));
			y = Mathf.Clamp(y, 0f, Mathf.Max(0f, Screen.height - tooltipTransform.Height));
			tooltipTransform.X = x - parent.x;
			tooltipTransform.Y = y - parent.y;
		}

		private void GuiService_GuiSceneStateChange(object sender, GuiSceneStateChangedEventArgs eventArgs)
		{
			switch (eventArgs.State)
			{
			case GuiSceneStateChangedEventArgs.GuiSceneState.Loaded:
				this.OnGuiSceneLoaded();
				break;
			case GuiSceneStateChangedEventArgs.GuiSceneState.Unloading:
				this.OnGuiSceneUnloaded();
				break;
			}
		}
	}
}
