/*
 * Extends the framework panel with a per-frame refresh loop driven by a dirty flag, a
 * ShowOrRefresh entry point, tutorial show and hide notifications, and a static helper that
 * creates a child panel under a parent transform. Subclasses set UseRefreshLoop before the panel
 * is shown, then set NeedRefresh whenever their data changes. OnShow starts RefreshLoop, which
 * calls RefreshContent at most once per frame and ends when the panel is hidden. ShowOrRefresh
 * shows a hidden panel or refreshes a visible one directly.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class GuiPanel : Cyrotor.Unity.Gui.GuiPanel
{
	/// <summary>
	/// Named StaticString keys for icon variants, one per field, each created when the class is
	/// first used.
	/// </summary>
	public static class IconSize
	{
		public static StaticString Large = new StaticString("Large");

		public static StaticString Small = new StaticString("Small");

		public static StaticString ShiftedLarge = new StaticString("ShiftedLarge");

		public static StaticString ShiftedSmall = new StaticString("ShiftedSmall");

		public static StaticString LogoLarge = new StaticString("LogoLarge");

		public static StaticString LogoSmall = new StaticString("LogoSmall");

		public static StaticString Leader = new StaticString("Leader");

		public static StaticString Mood = new StaticString("Mood");

		public static StaticString MoodScore = new StaticString("MoodScore");

		public static StaticString MoodDefeat = new StaticString("MoodDefeat");

		public static StaticString MoodVictory = new StaticString("MoodVictory");

		public static StaticString NegotiationLarge = new StaticString("NegotiationLarge");

		public static StaticString NegotiationEmptyLarge = new StaticString("NegotiationEmptyLarge");
	}

	private bool needRefresh;

	/// <summary>
	/// A true value is kept only while the panel is visible, so setting it on a hidden panel leaves
	/// the flag false and queues no refresh for the next show.
	/// </summary>
	protected bool NeedRefresh
	{
		get
		{
			return needRefresh;
		}
		set
		{
			if (needRefresh != value)
			{
				needRefresh = value && ((IGuiPanel)this).IsVisible;
			}
		}
	}

	/// <summary>
	/// Read only in OnShow, so a change while the panel is shown takes effect only at the next
	/// show.
	/// </summary>
	protected bool UseRefreshLoop
	{
		get;
		set;
	}

	/// <summary>
	/// The modifier that moves the panel in and out of its frame (set by the panel that holds it).
	/// </summary>
	public AgeModifierPosition PositionModifier { get; set; }

	public virtual void RefreshContent()
	{
	}

	/// <summary>
	/// Creates a panel held by another one: the prefab instantiated as the last child of the parent
	/// (under the name, or the prefab's), or, with no prefab, a new element holding only the panel.
	/// </summary>
	public static T Instanciate<T>(AgeTransform parent, Transform prefab, string name = null) where T : Cyrotor.Unity.Gui.GuiPanel
	{
		if (parent == null)
		{
			Diagnostics.LogError("Can't instantiate the panel '{0}': no parent.", typeof(T).Name);
			return null;
		}
		AgeTransform child;
		if (prefab != null)
		{
			child = parent.InstanciateChild(prefab, string.IsNullOrEmpty(name) ? prefab.name : name);
		}
		else
		{
			GameObject gameObject = new GameObject(string.IsNullOrEmpty(name) ? typeof(T).Name : name);
			gameObject.transform.SetParent(parent.transform, false);
			child = gameObject.AddComponent<AgeTransform>();
		}
		if (child == null)
		{
			return null;
		}
		// A prefab that already carries T is reused as it is; otherwise a new T component is
		// added, as it always is for a bare GameObject.
		T panel = child.GetComponent<T>();
		if (panel == null)
		{
			panel = child.gameObject.AddComponent<T>();
		}
		return panel;
	}

	public virtual void ShowOrRefresh(params object[] parameters)
	{
		if (!((IGuiPanel)this).IsVisible)
		{
			Show(parameters);
		}
		else
		{
			this.RefreshContent();
		}
	}

	public override void Show(params object[] parameters)
	{
		base.Show(parameters);
		if (!TutorialManager.IsActivated)
		{
			return;
		}
		Cyrotor.Unity.Event.IEventService service = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
		Diagnostics.Assert(service != null);
		// The event carries the short type name, whereas OnHide sends the full type name from
		// ToString.
		service.Notify(new EventTutorialPanelShowed(GetType().Name, ((IGuiPanel)this).Name, this));
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		if (UseRefreshLoop)
		{
			this.StartCoroutine(RefreshLoop());
		}
	}

	protected override IEnumerator OnHide(bool instant)
	{
		if (TutorialManager.IsActivated)
		{
			Cyrotor.Unity.Event.IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>();
			Diagnostics.Assert(eventService != null);
			eventService.Notify(new EventTutorialPanelHidden(GetType().ToString(), ((IGuiPanel)this).Name, this));
		}
		yield return base.OnHide(instant);
	}

	private IEnumerator RefreshLoop()
	{
		while (((IGuiPanel)this).IsVisible)
		{
			if (NeedRefresh)
			{
				// The flag is cleared before RefreshContent runs, so a NeedRefresh set during the
				// refresh schedules another pass on the next frame.
				NeedRefresh = false;
				RefreshContent();
			}
			yield return null;
		}
	}
}
