/*
 * Tutorial overlay that masks the screen around a target AgeTransform, frames it with a
 * rectangular or circular highlight and places an explanation box with an arrow pointing at it.
 * ShowHighlight and HideHighlight fetch the panel from the GUI service and set its content,
 * target, shape and the target's parent panels. Showing waits while the TutorialInstructionPanel
 * is hidden or hiding, or while the target's panels are not settled. A coroutine polls parent
 * panels that are still showing, and tutorial panel events retry or cancel the highlight.
 * OnTutorialLoad sets up the subscription that OnTutorialRelease removes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.Style;
using UnityEngine;

public class TutorialHighlightPanel : GuiPanel
{
	/// <summary>
	/// Text, target name and frame shape of one highlight.
	/// </summary>
	public struct HighlightData
	{
		public string Content;
		public string TargetName;
		public bool RectangularHighlight;
	}

	public AgeTransform HighlightMaskRectangular;

	public AgeTransform HighlightFrameRectangular;

	public AgeTransform HighlightMaskCircular;

	public AgeTransform HighlightFrameCircular;

	public AgeTransform ModalBackdrop;

	public AgeTransform ExplanationFrame;

	public AgeTransform ContentFrame;

	public AgePrimitiveLabel ContentLabel;

	public AgeTransform ArrowNW;

	public AgeTransform ArrowSW;

	public AgeTransform ArrowNE;

	public AgeTransform ArrowSE;

	/// <summary>
	/// Highlight data with empty text and target name and a rectangular shape.
	/// </summary>
	public static HighlightData WaitingHighlight = new HighlightData
	{
		Content = string.Empty,
		TargetName = string.Empty,
		RectangularHighlight = true
	};

	private IEventService eventService;

	private TutorialInstructionPanel tutorialPanel;

	/// <summary>
	/// True while WaitForTargetShowFinish runs, so ShowOrRefresh starts at most one waiting
	/// coroutine.
	/// </summary>
	private bool waitingForShowFinish;

	public string Content
	{
		get;
		set;
	}

	public AgeTransform Target
	{
		get;
		set;
	}

	public bool RectangularHighlight
	{
		get;
		set;
	}

	/// <summary>
	/// Every GuiPanel above the target in the hierarchy; the highlight shows only once all of them
	/// are visible and neither hiding nor showing.
	/// </summary>
	public List<GuiPanel> TargetParentPanels
	{
		get;
		set;
	}

	/// <summary>
	/// Does nothing when the GUI service or the panel is missing; Target is cleared first, so any
	/// later refresh treats the highlight as having no target.
	/// </summary>
	public static void HideHighlight()
	{
		IGuiService service = Services.GetService<IGuiService>();
		if (service != null)
		{
			TutorialHighlightPanel guiPanel = service.GetGuiPanel<TutorialHighlightPanel>();
			if (guiPanel != null)
			{
				guiPanel.Target = null;
				guiPanel.Hide(false);
			}
		}
	}

	/// <summary>
	/// target is dereferenced to collect its parent panels, so it must not be null; whether the
	/// panel actually shows now is left to ShowOrRefresh.
	/// </summary>
	public static void ShowHighlight(string content, AgeTransform target, bool rectangularHighlight = true)
	{
		TutorialHighlightPanel guiPanel = Services.GetService<IGuiService>().GetGuiPanel<TutorialHighlightPanel>();
		guiPanel.Content = content;
		guiPanel.Target = target;
		guiPanel.RectangularHighlight = rectangularHighlight;
		guiPanel.TargetParentPanels = new List<GuiPanel>(target.GetComponentsInParent<GuiPanel>());
		guiPanel.ShowOrRefresh(new object[0]);
		guiPanel.StopCoroutine(guiPanel.WaitForTargetShowFinish());
	}

	public override void Initialize()
	{
		this.eventService = Services.GetService<IEventService>();
		global::Cyrotor.Diagnostics.Assert(this.eventService != null);
		base.Initialize();
	}

	/// <summary>
	/// Must run before highlights are shown, because ShowOrRefresh defers to the instruction panel
	/// only once tutorialPanel is set.
	/// </summary>
	public void OnTutorialLoad()
	{
		this.TargetParentPanels = new List<GuiPanel>();
		this.HighlightMaskRectangular.Visible = false;
		this.HighlightMaskCircular.Visible = false;
		this.ModalBackdrop.Visible = false;
		this.tutorialPanel = base.GuiService.GetGuiPanel<TutorialInstructionPanel>();
		global::Cyrotor.Diagnostics.Assert(this.tutorialPanel != null);
		if (this.eventService != null)
		{
			this.eventService.EventRaise += this.EventService_EventRaise;
		}
	}

	public void OnTutorialRelease()
	{
		if (this.eventService != null)
		{
			this.eventService.EventRaise -= this.EventService_EventRaise;
		}
		TutorialHighlightPanel.HideHighlight();
		this.Target = null;
	}

	/// <summary>
	/// If the instruction panel is hidden or hiding, it is flagged to show the highlight later and
	/// this panel hides at once. If the target is settled, the panel shows or refreshes. Otherwise,
	/// if a parent is still showing, a coroutine waits for it; in any other case nothing happens
	/// until an event or a new call.
	/// </summary>
	public override void ShowOrRefresh(params object[] parameters)
	{
		if (this.tutorialPanel != null && (!this.tutorialPanel.IsVisible || this.tutorialPanel.IsHiding))
		{
			this.tutorialPanel.ShouldShowHighlight = true;
			this.Hide(true);
		}
		else if (this.CanShow())
		{
			base.ShowOrRefresh(parameters);
		}
		else if (!this.waitingForShowFinish && this.IsTargetShowing())
		{
			this.waitingForShowFinish = true;
			base.StartCoroutine(this.WaitForTargetShowFinish());
		}
	}

	public override void RefreshContent()
	{
		base.RefreshContent();
		if (!string.IsNullOrEmpty(this.Content))
		{
			this.ExplanationFrame.Visible = true;
			// The label height is zeroed before the text is set and then read back; the frame
			// height adds the frame and label margins, for example 10 + 5 + 40 + 5 + 10 = 70.
			this.ContentLabel.AgeTransform.Height = 0f;
			this.ContentLabel.Text = this.Content;
			this.ExplanationFrame.Height = this.ContentFrame.PixelMarginTop + this.ContentLabel.AgeTransform.PixelMarginTop + this.ContentLabel.AgeTransform.Height + this.ContentLabel.AgeTransform.PixelMarginBottom + this.ContentFrame.PixelMarginBottom;
			this.ContentLabel.AgeTransform.StartAllModifiers(true, false);
		}
		else
		{
			this.ExplanationFrame.Visible = false;
		}
		if (this.Target != null)
		{
			// The target's global rectangle positions both the frame and the mask of the chosen
			// shape, and the other shape is hidden.
			Rect position = default(Rect);
			this.Target.ComputeGlobalPosition(out position);
			this.ModalBackdrop.Visible = true;
			if (this.RectangularHighlight)
			{
				this.HighlightFrameRectangular.Visible = true;
				this.HighlightMaskRectangular.Visible = true;
				this.HighlightFrameCircular.Visible = false;
				this.HighlightMaskCircular.Visible = false;
				this.HighlightFrameRectangular.Position = position;
				this.HighlightMaskRectangular.Position = position;
			}
			else
			{
				this.HighlightFrameCircular.Visible = true;
				this.HighlightMaskCircular.Visible = true;
				this.HighlightFrameRectangular.Visible = false;
				this.HighlightMaskRectangular.Visible = false;
				this.HighlightFrameCircular.Position = position;
				this.HighlightMaskCircular.Position = position;
			}
			float centerX = position.x + 0.5f * position.width;
			float centerY = position.y + 0.5f * position.height;
			// A smaller y counts as the top half. On a 1920 by 1080 screen, a target at (100, 50)
			// sized 200 by 100 has its center at (200, 100), so it is left and top, and only
			// ArrowNW shows.
			bool isLeft = centerX < Screen.width * 0.5f;
			bool isTop = centerY < Screen.height * 0.5f;
			this.ArrowNW.Visible = (isLeft && isTop);
			this.ArrowNE.Visible = (!isLeft && isTop);
			this.ArrowSW.Visible = (isLeft && !isTop);
			this.ArrowSE.Visible = (!isLeft && !isTop);
			// On the left, the box is placed so that ArrowNW's center, at its offset inside the
			// box, lines up with the target center; on the right, ArrowNE's offset from the right
			// edge is used the same way.
			if (isLeft)
			{
				this.ExplanationFrame.X = centerX - this.ArrowNW.PixelOffsetLeft - 0.5f * this.ArrowNW.Width;
			}
			else
			{
				this.ExplanationFrame.X = centerX - this.ExplanationFrame.Width + this.ArrowNE.PixelOffsetRight + 0.5f * this.ArrowNE.Width;
			}
			// Targets in the top half get the box below their bottom edge, adjusted by ArrowNW's
			// top offset; targets in the bottom half get the box above, with its bottom at the
			// target's top plus ArrowSW's bottom offset.
			if (isTop)
			{
				this.ExplanationFrame.Y = position.y + position.height - this.ArrowNW.PixelOffsetTop;
			}
			else
			{
				this.ExplanationFrame.Y = position.y + this.ArrowSW.PixelOffsetBottom - this.ExplanationFrame.Height;
			}
		}
		else
		{
			if (this.ExplanationFrame.Visible)
			{
				// Without a target, the explanation box is centered on screen, and no mask, frame
				// or backdrop is shown.
				this.ExplanationFrame.X = (Screen.width - this.ExplanationFrame.Width) * 0.5f;
				this.ExplanationFrame.Y = (Screen.height - this.ExplanationFrame.Height) * 0.5f;
			}
			this.HighlightFrameRectangular.Visible = false;
			this.HighlightFrameCircular.Visible = false;
			this.HighlightMaskRectangular.Visible = false;
			this.HighlightMaskCircular.Visible = false;
			this.ModalBackdrop.Visible = false;
		}
		// The backdrop is also hidden whenever the instruction panel's modal frame is hidden,
		// overriding the choice above.
		if (this.tutorialPanel != null && !this.tutorialPanel.ModalFrame.Visible)
		{
			this.ModalBackdrop.Visible = false;
		}
	}

	/// <summary>
	/// After the base hide, the masks and backdrop are hidden, while the frames and arrows keep
	/// their last visibility.
	/// </summary>
	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		this.HighlightMaskRectangular.Visible = false;
		this.HighlightMaskCircular.Visible = false;
		this.ModalBackdrop.Visible = false;
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		this.RefreshContent();
		yield break;
	}

	/// <summary>
	/// False without a visible target, or while any parent panel is invisible, hiding or showing.
	/// </summary>
	private bool CanShow()
	{
		return this.Target != null && this.Target.Visible && !this.TargetParentPanels.Any((GuiPanel panel) => !panel.IsVisible || panel.IsHiding || panel.IsShowing);
	}

	/// <summary>
	/// Ignored until a target and its parent list are set. The handler unsubscribes while it reacts
	/// and resubscribes afterwards, so events raised during Hide or ShowOrRefresh do not re-enter
	/// it.
	/// </summary>
	private void EventService_EventRaise(object sender, EventRaiseEventArgs e)
	{
		if (this.Target != null && this.TargetParentPanels != null)
		{
			if (e.RaisedEvent is EventTutorialPanelHidden)
			{
				this.eventService.EventRaise -= this.EventService_EventRaise;
				string panelName = (string)((EventTutorialPanelHidden)((object)e.RaisedEvent)).PanelName;
				if (base.IsVisible)
				{
					// When a tutorial panel hides, a visible highlight is dropped if its target is
					// invisible or a parent panel is hidden, hiding, or is the panel named in the
					// event.
					if (!this.Target.Visible || this.TargetParentPanels.Any((GuiPanel panel) => !panel.IsVisible || panel.IsHiding || panel.name == panelName))
					{
						this.Hide(true);
					}
				}
				this.eventService.EventRaise += this.EventService_EventRaise;
			}
			else if (e.RaisedEvent is EventTutorialPanelShowed)
			{
				this.eventService.EventRaise -= this.EventService_EventRaise;
				// When a tutorial panel shows, a hidden highlight gets another try through
				// ShowOrRefresh.
				if (!base.IsVisible)
				{
					this.ShowOrRefresh(new object[0]);
				}
				this.eventService.EventRaise += this.EventService_EventRaise;
			}
		}
	}

	/// <summary>
	/// True while any parent panel of the target is still in its showing transition.
	/// </summary>
	private bool IsTargetShowing()
	{
		return this.Target != null && this.TargetParentPanels != null && this.TargetParentPanels.Any((GuiPanel panel) => panel.IsShowing);
	}

	/// <summary>
	/// Polls once per frame until no parent panel is showing, then retries ShowOrRefresh; the flag
	/// is cleared only after that call, so the retry cannot start a second coroutine.
	/// </summary>
	private IEnumerator WaitForTargetShowFinish()
	{
		while (this.IsTargetShowing())
		{
			yield return null;
		}
		this.ShowOrRefresh(new object[0]);
		base.StopCoroutine(this.WaitForTargetShowFinish());
		this.waitingForShowFinish = false;
		yield break;
	}
}
