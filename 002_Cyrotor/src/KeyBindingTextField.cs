using UnityEngine;

/// <summary>
/// The text field of a key binding in the options: the keys pressed while it has the focus make the
/// binding (its key-down receiver reads them), no character is typed into it. Once the keys pressed
/// since KeyMapStartTime are all released, it tells its key-up receiver (OnKeyUpMethod), which
/// applies the binding. KeyMapStartTime is int.MaxValue while no binding is being typed.
/// </summary>
public class KeyBindingTextField : AgeControlTextField
{
	public string OnKeyUpMethod = string.Empty;

	public GameObject OnKeyUpObject;

	public float KeyMapStartTime = int.MaxValue;

	public override void KeyInput()
	{
	}

	protected virtual void Update()
	{
		if (Time.time < this.KeyMapStartTime || Input.anyKey)
		{
			return;
		}
		this.KeyMapStartTime = int.MaxValue;
		if (this.OnKeyUpObject != null && !string.IsNullOrEmpty(this.OnKeyUpMethod))
		{
			this.OnKeyUpObject.SendMessage(this.OnKeyUpMethod, base.gameObject, SendMessageOptions.RequireReceiver);
		}
	}
}
