/*
 * Shows the affinity descriptor of the context as a label, or collapses the panel when the context
 * has none. OnShow reads the affinity name from a SimulationObjectWrapper, or scans the
 * descriptors of an IDescriptorEffectProvider. When a GUI element matches that name, its title is
 * shown in place of the raw name. The value label is then shifted past the title text. Hiding is
 * done only after the base show has run.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureFaction : GuiPanelFeature
{
	public AgePrimitiveLabel FactionTitle;

	public AgePrimitiveLabel FactionValue;

	public override StaticString InternalName
	{
		get
		{
			return "Faction";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		StaticString affinityMapping = StaticString.Empty;
		if (context is SimulationObjectWrapper)
		{
			affinityMapping = (context as SimulationObjectWrapper).GetDescriptorNameFromType("Affinity");
		}
		else if (context is IDescriptorEffectProvider)
		{
			IDescriptorEffectProvider descriptorEffectProvider = context as IDescriptorEffectProvider;
			foreach (SimulationDescriptor descriptor in descriptorEffectProvider.GetDescriptors())
			{
				// The first descriptor of type "Affinity" wins; any later ones are ignored.
				if (descriptor.Type == "Affinity")
				{
					affinityMapping = descriptor.Name;
					break;
				}
			}
		}
		// Stays true when no affinity name was found, including for contexts of neither supported
		// type.
		bool needHide = true;
		if (!StaticString.IsNullOrEmpty(affinityMapping))
		{
			string text = affinityMapping;
			GuiElement guiElement = default(GuiElement);
			if (base.GuiService.GuiPanelHelper.TryGetGuiElement(affinityMapping, out guiElement))
			{
				text = guiElement.Title;
			}
			FactionValue.ForceText(text);
			// The offset is the localized title's text width plus twice its left margin. For
			// example, a 40-pixel title with a 5-pixel margin puts the value at 50.
			FactionValue.AgeTransform.PixelMarginLeft = FactionTitle.Font.ComputeTextWidth(AgeLocalizer.Instance.LocalizeString(FactionTitle.Text), FactionTitle.ForceCaps, false) + 2f * FactionTitle.AgeTransform.PixelMarginLeft;
			base.AgeTransform.Height = FactionValue.AgeTransform.Height;
			needHide = false;
		}
		yield return base.OnShow(parameters);
		if (needHide)
		{
			base.AgeTransform.Visible = false;
			base.AgeTransform.Height = 0f;
		}
	}
}
