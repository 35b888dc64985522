/*
 * A check-box filter for one module tag: SetContent stores the client, tag and state, and a toggle
 * switch updates the check mark and sends OnToggleModuleTagFilter with this filter to the client.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class ModuleTagFilter : MonoBehaviour
{
	public AgeControlToggle Toggle;

	public AgeTransform CheckBox;

	public AgePrimitiveLabel FilterLabel;

	public AgeTooltip Tooltip;

	public string Tag
	{
		get;
		set;
	}

	private GameObject client;

	public void SetContent(string tag, bool state, GameObject client)
	{
		this.client = client;
		this.Tag = tag;
		this.FilterLabel.Text = this.Tag;
		// The tooltip key is the fixed prefix with the tag appended, so each tag needs its own
		// localized description.
		this.Tooltip.Content = AgeLocalizer.Instance.LocalizeString("%ModuleTagFilterDescription" + this.Tag);
		this.Toggle.State = state;
		this.CheckBox.Visible = this.Toggle.State;
	}

	private void OnToggleFilterCB(GameObject obj)
	{
		// Does nothing until SetContent has provided a client.
		if (this.client != null)
		{
			this.CheckBox.Visible = this.Toggle.State;
			this.client.SendMessage("OnToggleModuleTagFilter", this);
		}
	}
}
