/*
 * Two-state control whose State flips on left click and is mirrored into the interaction state
 * passed to NotifyChange. Left, right and middle clicks each forward the control's GameObject to
 * their own method on OnSwitchObject. Handlers keyed by OnSwitchData let a group of toggles be
 * enabled, disabled or selected by a single string, so only the toggle whose data equals the
 * selection turns on.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlToggle : AgeControl
{
	public GameObject OnSwitchObject;
	public object OnSwitchDataObject;
	public string OnSwitchMethod		= string.Empty;
	public string OnRightClickMethod	= string.Empty;
	public string OnMiddleClickMethod	= string.Empty;
	public string OnSwitchData			= string.Empty;
	
	private AgeControl.AgeControlInteractionState interactionState = new AgeControl.AgeControlInteractionState();

	[SerializeField] private bool state;
	public bool State
	{
		get { return state; }
		set
		{
			// Only a real change updates the display state and notifies.
			if (state != value)
			{
				state				= value;
				interactionState.On	= value;
				NotifyChange(interactionState);
			}
		}
	}
	
	public bool Hovered
	{
		get
		{
			return interactionState.Hover;
		}
		private set
		{
			if (interactionState.Hover != value)
			{
				interactionState.Hover = value;
			}
		}
	}

	public override void Init()
	{
		// The initialized guard makes this run once, syncing the display state with the serialized
		// state and clearing hover.
		if (!initialized)
		{
			base.Init();
			interactionState.On = State;
			OnResetInteraction();
		}
	}
	
	public override void MouseEnter(Vector2 cursor)
	{
		if (!Hovered)
		{
			Hovered = true;
			NotifyChange(interactionState);
		}

		base.MouseEnter(cursor);
	}
	
	public override void MouseLeave(Vector2 cursor)
	{
		if (Hovered)
		{
			Hovered = false;
			NotifyChange(interactionState);
		}

		base.MouseLeave(cursor);
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		switch (mouseEventData.MouseButtonIndex)
		{
		// Left Click
		case 0:
		{
			// State flips before the switch callback runs, so the receiver reads the new value.
			State = !State;

			if (OnSwitchObject && !string.IsNullOrEmpty(OnSwitchMethod))
			{
				OnSwitchObject.SendMessage(OnSwitchMethod, gameObject, SendMessageOptions.RequireReceiver);
			}

			NotifyChange(interactionState);
		}
		break;
		// Right Click
		case 1:
		{
			if (OnSwitchObject && !string.IsNullOrEmpty(OnRightClickMethod))
			{
				OnSwitchObject.SendMessage(OnRightClickMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		break;
		// Middle Click
		case 2:
		{
			if (OnSwitchObject &&!string.IsNullOrEmpty(OnMiddleClickMethod))
			{
				OnSwitchObject.SendMessage(OnMiddleClickMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		break;
		}

		// base.MouseDown runs for every button, including ones not handled above.
		base.MouseDown(mouseEventData);
	}

	public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (!Application.isPlaying)
		{
			// Outside play mode the state is sent again on each editor render so the display keeps
			// up.
			NotifyChange(interactionState);
		}
	}

	private void OnApplySwitchData(string callbackData)
	{ 
		OnSwitchData = callbackData;
		NotifyChange(interactionState);
	}

	private void OnResetInteraction()
	{
		Hovered = false;
		NotifyChange(interactionState);
	}

	private void OnSetDisable(string itemData)
	{
		if (OnSwitchData == itemData)
		{
			AgeTransform.Enable = false;
		}
	}
	
	private void OnSetEnable(string itemData)
	{
		if (OnSwitchData == itemData)
		{
			AgeTransform.Enable = true;
		}
	}

	private void OnSetSelection(string newSelection)
	{
		// Selection "b" turns on the toggle whose OnSwitchData is "b" and turns off every other
		// toggle that receives it.
		State = newSelection == OnSwitchData;
	}
}
