/*
 * Wraps an attitude state reference and its modifier names so GUI code can show a title and
 * description for it. The panel helper is fetched from the GUI service on first use and cached.
 * The GuiElement is then looked up by Name, which is the reference converted to a string, and is
 * cached once found. When no element exists, Title and Description both return a marked-up
 * placeholder containing the name instead of failing.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiAttitudeState : IDescriptionFeatureProvider, IModifierNamesFeatureProvider, ITitleFeatureProvider
{
	public GuiAttitudeState(StaticString attitudeStateReference, List<StaticString> modifierNames)
	{
		this.AttitudeStateReference = attitudeStateReference;
		this.ModifierNames = modifierNames;
	}

	public StaticString AttitudeStateReference { get; private set; }

	public List<StaticString> ModifierNames { get; private set; }

	private IGuiPanelHelper GuiPanelHelper
	{
		get
		{
			if (this.guiPanelHelper == null)
			{
				this.guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
				global::Cyrotor.Diagnostics.Assert(this.guiPanelHelper != null, "Unable to access GuiPanelHelper");
			}
			return this.guiPanelHelper;
		}
	}

	private GuiElement AttitudeStateGuiElement
	{
		get
		{
			// While the cached element is still null, the lookup and the warning run again on
			// every access, so a missing element is retried rather than remembered.
			if (this.attitudeStateGuiElement == null && !this.GuiPanelHelper.TryGetGuiElement(this.Name, out this.attitudeStateGuiElement))
			{
				global::Cyrotor.Diagnostics.LogWarning("Cannot find a GuiElement for the attitude state {0}", new object[]
				{
					this.Name
				});
			}
			return this.attitudeStateGuiElement;
		}
	}

	public string Name
	{
		get
		{
			return this.AttitudeStateReference;
		}
	}

	public string Title
	{
		get
		{
			if (this.AttitudeStateGuiElement != null)
			{
				return AgeLocalizer.Instance.LocalizeString(this.AttitudeStateGuiElement.Title);
			}
			return "#FF0000#Missing GuiElement #REVERT#(" + this.Name + ")";
		}
	}

	public string Description
	{
		get
		{
			if (this.AttitudeStateGuiElement != null)
			{
				return this.AttitudeStateGuiElement.Description;
			}
			return "#FF0000#Missing GuiElement #REVERT#(" + this.Name + ")";
		}
	}

	public override string ToString()
	{
		return this.Title;
	}

	private GuiElement attitudeStateGuiElement;

	private IGuiPanelHelper guiPanelHelper;
}
