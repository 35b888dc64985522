/*
 * Extends the constructible tooltip data so that a booster generator's tooltip lists its own
 * descriptors, followed by the descriptors of the booster it produces, looked up by name in the
 * booster definition database.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class BoosterGeneratorTooltipData : ConstructibleTooltipData
{
  public BoosterGeneratorTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElement) : base(empire, context, constructibleElement)
  {
  }

  public override IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    // Unlike the base iterator, which yields nothing in this case, this override returns null when
    // no element is set.
    if (constructibleElement == null)
      return null;

    BoosterGeneratorDefinition boosterGeneratorDefiniton = constructibleElement as BoosterGeneratorDefinition;
    if (boosterGeneratorDefiniton == null)
      return constructibleElement.Descriptors;

    BoosterDefinition boosterDefinition = null;
    IDatabase<BoosterDefinition> boosterDefinitionDatabase = Databases.GetDatabase<BoosterDefinition>(false);
    // Elements that are not booster generators, or that name a booster missing from the database,
    // show only their own descriptors.
    if (!boosterDefinitionDatabase.TryGetValue(boosterGeneratorDefiniton.BoosterDefinitionName, out boosterDefinition))
      return constructibleElement.Descriptors;

    List<SimulationDescriptor> descriptors = new List<SimulationDescriptor>();
    descriptors.AddRange(constructibleElement.Descriptors);

    // The booster's effects are gathered through a stacked-booster view of its definition.
    GuiStackedBooster guiStackedBoosters = new GuiStackedBooster(boosterDefinition);
    descriptors.AddRange(((IDescriptorEffectProvider)guiStackedBoosters).GetDescriptors());

    return descriptors;
  }

  public override string ToString()
  {
    if (this.Constructible != null)
      return "BoosterGeneratorTooltipData: " + (string)this.Constructible.Name;
    return base.ToString();
  }
}
