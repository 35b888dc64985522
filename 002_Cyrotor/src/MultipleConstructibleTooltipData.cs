/*
 * Tooltip data wrapping one or more constructible elements together with a technology, exposed
 * through the feature-provider interfaces that tooltips query. Most members delegate to the first
 * element, Constructible, when it implements the matching interface, and otherwise return a
 * neutral value such as null, 0, false or an empty equipment set. Title and icon consult GUI
 * elements for the technology or the element in a set order. ToList splits the wrapper into one
 * ConstructibleTooltipData per element, each sharing the same empire and context.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultipleConstructibleTooltipData : IUnitAbilityController, IAttributeFeatureProvider, IBattleActionProvider, ICategoryProvider, ICostFeatureProvider, IDescriptorEffectProvider, IEquipmentProvider, IImageFeatureProvider, ITitleFeatureProvider
{
	public enum TechnologyState
	{
		Normal,
		Unlocked,
		AccessGranted
	}

	/// <summary>
	/// Index 0 is the element most members read. The list constructor stores the caller's list
	/// itself, so later changes to that list show up here.
	/// </summary>
	private List<ConstructibleElement> constructibleElements;

	private TechnologyDefinition technologyDefinition;

	private SimulationObjectWrapper context;

	private Empire empire;

	public XmlNamedReference BattleActionName
	{
		get
		{
			// Delegates to the first element; returns null when that element does not provide
			// battle actions.
			if (this.Constructible is IBattleActionProvider)
			{
				return (this.Constructible as IBattleActionProvider).BattleActionName;
			}
			return null;
		}
	}

	public StaticString Category
	{
		get
		{
			// An empty list yields StaticString.Empty here instead of reading index 0.
			if (this.constructibleElements.Count == 0)
			{
				return StaticString.Empty;
			}
			return this.constructibleElements[0].Category;
		}
	}

	public ConstructibleElement Constructible
	{
		get
		{
			// This is always the first element; any further elements are reached only through
			// Constructibles or ToList.
			return this.constructibleElements[0];
		}
	}

	public List<ConstructibleElement> Constructibles
	{
		get
		{
			return this.constructibleElements;
		}
	}

	public SimulationObjectWrapper Context
	{
		get
		{
			return this.context;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			// Checks for a null list, which is what the parameterless constructor leaves, rather
			// than for an empty one.
			if (this.constructibleElements == null)
			{
				return StaticString.Empty;
			}
			return this.constructibleElements[0].DefaultClass;
		}
	}

	public Empire Empire
	{
		get
		{
			return this.empire;
		}
	}

	public MultipleConstructibleTooltipData.TechnologyState CurrentTechnologyState
	{
		get;
		set;
	}

	public StaticString SubCategory
	{
		get
		{
			if (this.constructibleElements.Count == 0)
			{
				return StaticString.Empty;
			}
			return this.constructibleElements[0].SubCategory;
		}
	}

	public TechnologyDefinition TechnologyDefinition
	{
		get
		{
			return this.technologyDefinition;
		}
	}

	public string Title
	{
		get
		{
			IGuiService service = Services.GetService<IGuiService>();
			GuiElement guiElement;
			// The element's own title is used only when exactly one element is wrapped and it has
			// a GUI element. Otherwise the technology's GUI title is used, e.g. with two elements;
			// if the technology has no GUI element either, its raw name is returned.
			if (this.Constructible != null && this.constructibleElements.Count == 1 && service.GuiPanelHelper.TryGetGuiElement(this.Constructible.Name, out guiElement))
			{
				return guiElement.Title;
			}
			if (service.GuiPanelHelper.TryGetGuiElement(this.technologyDefinition.Name, out guiElement))
			{
				return guiElement.Title;
			}
			return this.technologyDefinition.Name;
		}
	}

	public UnitEquipmentSet UnitEquipmentSet
	{
		get
		{
			if (this.Constructible is IEquipmentProvider)
			{
				return (this.Constructible as IEquipmentProvider).UnitEquipmentSet;
			}
			// Returns a fresh empty set instead of null when the first element carries no
			// equipment.
			return new UnitEquipmentSet();
		}
	}

	/// <summary>
	/// Wraps the single given element in a new one-item list.
	/// </summary>
	public MultipleConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, ConstructibleElement constructibleElements, TechnologyDefinition technologyDefinition, MultipleConstructibleTooltipData.TechnologyState state = MultipleConstructibleTooltipData.TechnologyState.Normal) : this()
	{
		this.empire = empire;
		this.context = context;
		this.constructibleElements = new List<ConstructibleElement>();
		this.constructibleElements.Add(constructibleElements);
		this.technologyDefinition = technologyDefinition;
		this.CurrentTechnologyState = state;
	}

	public MultipleConstructibleTooltipData(Empire empire, SimulationObjectWrapper context, List<ConstructibleElement> constructibleElements, TechnologyDefinition technologyDefinition, MultipleConstructibleTooltipData.TechnologyState state = MultipleConstructibleTooltipData.TechnologyState.Normal) : this()
	{
		this.empire = empire;
		this.context = context;
		this.constructibleElements = constructibleElements;
		this.technologyDefinition = technologyDefinition;
		this.CurrentTechnologyState = state;
	}

	/// <summary>
	/// Leaves every field unset; DefaultClass is the only member that checks for the resulting null
	/// list.
	/// </summary>
	public MultipleConstructibleTooltipData()
	{
	}

	public float GetAttributeValue(StaticString attributeName)
	{
		if (this.Constructible is IAttributeFeatureProvider)
		{
			return (this.Constructible as IAttributeFeatureProvider).GetAttributeValue(attributeName);
		}
		return 0f;
	}

	/// <summary>
	/// No delta is tracked for this tooltip, so this is always 0.
	/// </summary>
	public float GetAttributeDelta(StaticString attributeName)
	{
		return 0f;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Returns null, not an empty sequence, when there is no first element.
		if (this.Constructible == null)
		{
			return null;
		}
		return this.Constructible.Descriptors;
	}

	/// <summary>
	/// Lookup order: the technology's GUI icon first, then the first element's own icon if it
	/// provides images, then the context's GUI element if the context is a GUI entity, else the GUI
	/// element found by the first element's name. Once the first element is an image provider, its
	/// answer is final, even when it is false.
	/// </summary>
	public bool TryGetTextureFromIcon(StaticString size, out Texture2D texture)
	{
		IGuiService service = Services.GetService<IGuiService>();
		GuiElement guiElement;
		if (this.technologyDefinition != null && service.GuiPanelHelper.TryGetGuiElement(this.technologyDefinition.Name, out guiElement) && service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, size, out texture))
		{
			return true;
		}
		if (this.Constructible is IImageFeatureProvider)
		{
			return (this.Constructible as IImageFeatureProvider).TryGetTextureFromIcon(size, out texture);
		}
		IGuiEntity guiEntity = this.context as IGuiEntity;
		if (guiEntity != null)
		{
			guiElement = guiEntity.Gui;
		}
		else
		{
			service.GuiPanelHelper.TryGetGuiElement(this.constructibleElements[0].Name, out guiElement);
		}
		// The null check covers a context whose Gui is null and a failed lookup by name.
		if (guiElement != null && service.GuiPanelHelper.TryGetTextureFromIcon(guiElement, size, out texture))
		{
			return true;
		}
		// Every path must assign the out parameter, so a failed lookup reports null along with
		// false.
		texture = null;
		return false;
	}

	public List<ConstructibleTooltipData> ToList()
	{
		// Produces one ConstructibleTooltipData per wrapped element, in list order.
		return this.constructibleElements.ConvertAll<ConstructibleTooltipData>(new Converter<ConstructibleElement, ConstructibleTooltipData>(this.CreateConstructibleTooltipData));
	}

	public override string ToString()
	{
		if (this.Constructible != null)
		{
			return "TooltipData: " + this.Constructible.Name;
		}
		return base.ToString();
	}

	public bool CheckUnitAbility(StaticString unitAbilityName, int level = -1)
	{
		// Returns false unless the first element controls unit abilities; the default level of -1
		// is passed through unchanged.
		return this.Constructible is IUnitAbilityController && (this.Constructible as IUnitAbilityController).CheckUnitAbility(unitAbilityName, level);
	}

	public StaticString[] GetUnitAbilityParameters(StaticString unitAbilityName)
	{
		if (this.Constructible is IUnitAbilityController)
		{
			return (this.Constructible as IUnitAbilityController).GetUnitAbilityParameters(unitAbilityName);
		}
		return null;
	}

	public UnitAbilityReference[] GetAbilities()
	{
		if (this.Constructible is IUnitAbilityController)
		{
			return (this.Constructible as IUnitAbilityController).GetAbilities();
		}
		return null;
	}

	private ConstructibleTooltipData CreateConstructibleTooltipData(ConstructibleElement constructibleElement)
	{
		return new ConstructibleTooltipData(this.Empire, this.Context, constructibleElement);
	}
}
