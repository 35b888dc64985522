/*
 * Represents one tab of the options panel: Initialize builds title, icon and tooltip names from
 * the category, and switching the toggle hands this tab to the parent panel.
 */
using UnityEngine;


public class OptionsTabToggle : MonoBehaviour
{
	public string CategoryName { get; private set; }

	public AgeControlToggle Toggle;
	public AgePrimitiveLabel TitleLabel;
	public AgePrimitiveImage TitleIcon;

	private OptionsModalPanel parent;

	public void Initialize(string applicationSettingsCategory, OptionsModalPanel parent)
    {
        // The title and tooltip get '%'-prefixed localization keys, while the icon texture name
        // has no prefix.
        this.TitleLabel.Text = "%OptionToggle" + applicationSettingsCategory + "Title";
        this.TitleIcon.Image = AgeManager.Instance.FindDynamicTexture("OptionToggle" + applicationSettingsCategory + "Icon", false);
        if (this.Toggle.AgeTransform.AgeTooltip != null)
        {
            this.Toggle.AgeTransform.AgeTooltip.Content = "%OptionToggle" + applicationSettingsCategory + "Description";
        }
        this.CategoryName = applicationSettingsCategory;
		this.parent = parent;
    }

	private void OnSwitchCB(GameObject obj)
	{
		this.parent.OnTabToggleSwitch(this);
	}
}
