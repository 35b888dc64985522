/*
 * Describes a resource deposit for a tooltip. The constructor chooses the tooltip class and the
 * category from the resource type: Strategic gets the strategic pair, and every other type gets
 * the luxury pair. Context exposes the owning empire as the simulation object.
 * BoosterDefinitionName follows whatever Constructible is set to.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class ResourceTooltipData : ICategoryProvider, ICostFeatureProvider
{
	public ResourceTooltipData(ResourceDefinition resourceDefinition, Empire empire)
	{
		// Both arguments are expected to be non-null, and the constructor reads resourceDefinition
		// right after these checks.
		Diagnostics.Assert(!(resourceDefinition == null));
		Diagnostics.Assert(!(empire == null));
		if (resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
		{
			this.TooltipClass = new StaticString("StrategicResource");
			this.Category = new StaticString("ResourceDeposit_Strategic");
		}
		else
		{
			this.TooltipClass = new StaticString("LuxuryResource");
			this.Category = new StaticString("ResourceDeposit_Luxury");
		}
		this.Empire = empire;
		this.ShowBoosterState = false;
		this.ResourceName = resourceDefinition.Name;
	}

	public StaticString ResourceName { get; set; }

	public StaticString Category { get; private set; }

	public StaticString SubCategory
	{
		get
		{
			return StaticString.Empty;
		}
	}

	public StaticString TooltipClass { get; private set; }

	public StaticString BoosterDefinitionName
	{
		get
		{
			// No constructible assigned yields an empty name rather than null.
			if (this.Constructible == null)
			{
				return StaticString.Empty;
			}
			return this.Constructible.Name;
		}
	}

	public Empire Empire { get; set; }

	public SimulationObjectWrapper Context
	{
		get
		{
			return this.Empire;
		}
	}

	public ConstructibleElement Constructible { get; set; }

	public bool ShowBoosterState { get; set; }
}
