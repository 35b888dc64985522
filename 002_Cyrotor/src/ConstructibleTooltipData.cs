/*
 * Adapts a constructible element, with an optional context object and empire, to the feature
 * interfaces that tooltips read from. Most members cast the element to the matching interface and
 * forward to it, returning an empty, zero or null value when it does not implement that interface.
 * Title and icon fall back first to the context's own GUI entity and then to a GUI element looked
 * up under the element's name. Unit ability queries ask the context first and the element second.
 * Subclasses may replace the element through the protected setter.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Collections.Generic;
using UnityEngine;

public class ConstructibleTooltipData : IUnitAbilityController, IAttributeFeatureProvider,
  IBattleActionProvider, ICategoryProvider, ICostFeatureProvider, IDescriptorEffectProvider,
  IEquipmentProvider, IImageFeatureProvider, ISimulationContextProvider, ITitleFeatureProvider
{
  /// <summary>
  /// Protected so that subclass descriptor overrides can read the element directly.
  /// </summary>
  protected ConstructibleElement constructibleElement;
  private SimulationObjectWrapper context;
  private Empire empire;

  public ConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElement)
    : this()
  {
    this.empire = empire;
    this.context = context;
    this.constructibleElement = constructibleElement;
  }

  /// <summary>
  /// Copies the element out of the construction, which must not be null because its property is
  /// read unconditionally.
  /// </summary>
  public ConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, Construction construction)
    : this()
  {
    this.empire = empire;
    this.context = context;
    constructibleElement = construction.ConstructibleElement;
  }

  public ConstructibleTooltipData()
  {
  }

  ~ConstructibleTooltipData()
  {
  }

  /// <summary>
  /// Null when the element does not provide a battle action, including when no element is set.
  /// </summary>
  public XmlNamedReference BattleActionName
  {
    get
    {
      IBattleActionProvider provider = constructibleElement as IBattleActionProvider;
      if (provider != null)
        return provider.BattleActionName;
      return null;
    }
  }

  public StaticString Category
  {
    get
    {
      if (constructibleElement == null)
        return StaticString.Empty;
      return constructibleElement.Category;
    }
  }

  public ConstructibleElement Constructible
  {
    get
    {
      return constructibleElement;
    }
    protected set
    {
      constructibleElement = value;
    }
  }

  public SimulationObjectWrapper Context { get { return context; } }

  public StaticString DefaultClass
  {
    get
    {
      if (constructibleElement == null)
        return StaticString.Empty;
      return constructibleElement.DefaultClass;
    }
  }
  public Empire Empire { get { return empire; } }

  public SimulationObject SimulationContext { get { return (SimulationObject)context; } }

  public StaticString SubCategory
  {
    get
    {
      if (constructibleElement == null)
        return StaticString.Empty;
      return constructibleElement.SubCategory;
    }
  }

  public string Title
  {
    get
    {
      ITitleFeatureProvider provider = constructibleElement as ITitleFeatureProvider;
      if (provider != null)
        return provider.Title;

      // Fall back: context is itself a title feature provider? (exemple: a village has a proper name).
      IGuiEntity entity = context as IGuiEntity;
      if (entity != null && entity.Gui != null)
        return entity.Gui.Title;

      IGuiService guiService = Services.GetService<IGuiService>();
      GuiElement element;
      // Reached only when neither the element nor the context supplies a title; the element's name
      // is the key into the GUI panel helper, and the bare name is returned when no entry exists.
      if (guiService.GuiPanelHelper.TryGetGuiElement(constructibleElement.Name, out element))
        return element.Title;
      return constructibleElement.Name;
    }
  }

  public UnitEquipmentSet UnitEquipmentSet
  {
    get
    {
      IEquipmentProvider provider = constructibleElement as IEquipmentProvider;
      if (provider != null)
        return provider.UnitEquipmentSet;
      // Each call creates a new empty set when the element carries no equipment.
      return new UnitEquipmentSet();
    }
  }

  public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
  {
    // The context is asked first, so when both implement the controller the element is never
    // consulted; the result is false when neither does.
    if (context is IUnitAbilityController)
      return (context as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
    if (this.Constructible is IUnitAbilityController)
      return (this.Constructible as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
    return false;
  }

  public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
  {
    if (context is IUnitAbilityController)
      return (context as IUnitAbilityController).GetUnitAbilityParameters(unitAbilityName);
    if (this.Constructible is IUnitAbilityController)
      return (this.Constructible as IUnitAbilityController).GetUnitAbilityParameters(unitAbilityName);
    return null;
  }

  public UnitAbilityReference[] GetAbilities()
  {
    if (context is IUnitAbilityController)
      return (context as IUnitAbilityController).GetAbilities();
    if (this.Constructible is IUnitAbilityController)
      return (this.Constructible as IUnitAbilityController).GetAbilities();
    return new UnitAbilityReference[0];
  }

  public float GetAttributeValue(StaticString attributeName)
  {
    IAttributeFeatureProvider provider = constructibleElement as IAttributeFeatureProvider;
    if (provider != null)
      return provider.GetAttributeValue(attributeName);
    return 0.0f;
  }

  public float GetAttributeDelta(StaticString attributeName)
  {
    // Always zero, so attribute rows filled from this data through FeatureItemAttribute take the
    // neutral "AttributeNormal" colour.
    return 0.0f;
  }

  /// <summary>
  /// Being an iterator, this reads the element's descriptors only when the caller enumerates, not
  /// when it is called; a null element gives an empty sequence.
  /// </summary>
  public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
  {
    if (constructibleElement == null)
      yield break;

    foreach (SimulationDescriptor descriptor in constructibleElement.GetDescriptors())
       yield return descriptor;
  }

  public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
  {
    IImageFeatureProvider provider = constructibleElement as IImageFeatureProvider;
    if (provider != null)
      return provider.TryGetTextureFromIcon(size, out texture);

    IGuiService guiService = Services.GetService<IGuiService>();
    GuiElement element;
    IGuiEntity entity = context as IGuiEntity;
    // A context GUI entity takes priority over the name lookup; if the lookup fails, element stays
    // null and the method reports no texture.
    if (entity != null)
      element = entity.Gui;
    else
      guiService.GuiPanelHelper.TryGetGuiElement(constructibleElement.Name, out element);
    if (element != null && guiService.GuiPanelHelper.TryGetTextureFromIcon(element, size, out texture))
      return true;

    // Needed when element is null, because the helper call that would assign the out parameter is
    // then skipped.
    texture = null;
    return false;
  }

  public override string ToString()
  {
    if (this.Constructible != null)
      return "TooltipData: " + (string)this.Constructible.Name;
    return base.ToString();
  }
}
