using UnityEngine;

/// <summary>
/// Base of the GUI's interactive elements: the AgeManager sends it the mouse and keyboard events
/// of its transform (while that is shown and enabled), and it tells the modifiers of its element
/// when its interaction state changes.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(AgeTransform))]
public class AgeControl : MonoBehaviour
{
	/// <summary>
	/// Whether Init has run.
	/// </summary>
	protected bool initialized;

	private AgeTransform ageTransform;

	/// <summary>
	/// The interaction state a control shows: hovered, and on (pressed, switched or focused).
	/// </summary>
	public struct AgeControlInteractionState
	{
		public bool Hover;

		public bool On;
	}

	public AgeTransform AgeTransform
	{
		get
		{
			if (this.ageTransform == null)
			{
				this.ageTransform = this.GetComponent<AgeTransform>();
			}

			return this.ageTransform;
		}
	}

	/// <summary>
	/// Whether this control, once focused, takes every key for itself.
	/// </summary>
	public virtual bool IsKeyExclusive
	{
		get { return false; }
	}

	public virtual void Init()
	{
		this.initialized = true;
	}

	/// <summary>
	/// Whether the point, relative to the parent of the control's transform, is on the control.
	/// </summary>
	public virtual bool Contains(Vector2 localCursorPos)
	{
		return this.AgeTransform != null && this.AgeTransform.Position.Contains(localCursorPos);
	}

	public virtual void MouseEnter(Vector2 cursor)
	{
	}

	public virtual void MouseLeave(Vector2 cursor)
	{
	}

	public virtual void MouseDown(AgeMouseEventData mouseEventData)
	{
	}

	public virtual void MouseUp(AgeMouseEventData mouseEventData)
	{
	}

	public virtual void MouseDrag(AgeMouseEventData mouseEventData)
	{
	}

	public virtual void MouseWheel(float increment)
	{
	}

	/// <summary>
	/// A key went down while this control has the focus.
	/// </summary>
	public virtual void KeyDown()
	{
	}

	/// <summary>
	/// Characters were typed while this control has the focus.
	/// </summary>
	public virtual void KeyInput()
	{
	}

	public virtual void FocusGain()
	{
	}

	public virtual void FocusLoss()
	{
	}

	/// <summary>
	/// The control's transform moved or was resized.
	/// </summary>
	public virtual void OnPositionRecomputed()
	{
	}

	/// <summary>
	/// Drawing of the control outside play mode, in the editor.
	/// </summary>
	public virtual void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
		if (!this.initialized)
		{
			this.Init();
		}
	}

	/// <summary>
	/// Tells the modifiers of this element and of its children the new interaction state, so they
	/// show it (highlight, colour, animation).
	/// </summary>
	protected void NotifyChange(AgeControl.AgeControlInteractionState interactionState)
	{
		if (this.AgeTransform == null)
		{
			return;
		}

		this.NotifyChange(this.AgeTransform, interactionState);
	}

	private void NotifyChange(AgeTransform target, AgeControl.AgeControlInteractionState interactionState)
	{
		AgeModifier[] modifiers = target.GetComponents<AgeModifier>();
		for (int index = 0; index < modifiers.Length; index++)
		{
			modifiers[index].OnInteractionChange(interactionState);
		}

		System.Collections.Generic.List<AgeTransform> children = target.GetChildren();
		for (int index = 0; index < children.Count; index++)
		{
			// A child control shows its own state.
			if (children[index].GetComponent<AgeControl>() == null)
			{
				this.NotifyChange(children[index], interactionState);
			}
		}
	}
}
