/*
 * Displays one module in a list: a check mark for whether it is active, its title, and a toggle
 * whose switch callback goes to the client with the module as data.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class ModLine : MonoBehaviour
{
	public AgeTransform LineCheck;

	public AgeControlToggle LineSelect;

	public AgePrimitiveLabel Title;

	public void RefreshContent(RuntimeModule runtimeModule, GameObject client, bool active, bool selected)
	{
		this.LineCheck.Visible = active;
		this.Title.Text = runtimeModule.Title;
		this.LineSelect.State = selected;
		this.LineSelect.OnSwitchObject = client;
		this.LineSelect.OnSwitchDataObject = runtimeModule;
	}
}
