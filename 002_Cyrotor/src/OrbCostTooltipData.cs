/*
 * Holds a fixed class, title and description for an orb cost tooltip, with the empire also serving
 * as the property-effect context. The constructor asserts that the empire is not null, and only
 * Empire stays publicly settable afterwards.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class OrbCostTooltipData : IDescriptionFeatureProvider, ITitleFeatureProvider
{
	public StaticString TooltipClass
	{
		get;
		private set;
	}

	public Empire Empire
	{
		get;
		set;
	}

	public IPropertyEffectFeatureProvider Context
	{
		get
		{
			return this.Empire;
		}
	}

	public string Title
	{
		get;
		private set;
	}

	public string Description
	{
		get;
		private set;
	}

	public OrbCostTooltipData(StaticString tooltipClass, Empire empire, string title, string description)
	{
		Diagnostics.Assert(empire != null);
		this.TooltipClass = tooltipClass;
		this.Empire = empire;
		this.Title = title;
		this.Description = description;
	}
}
