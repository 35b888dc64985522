/*
 * Defines a map boost as read from XML: a name, terrain type mappings, an effect duration that
 * defaults to -1, and a list of effect entries. Each lookup checks every effect's prerequisites
 * against the given empire. GetValidEffects keeps the passing effects, GetValidDescriptors
 * flattens their descriptor references in order, and GetDescriptors turns those references into
 * simulation descriptors. The GUI element is found by the definition's name.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class MapBoostDefinition : IDatatableElement, IGuiEntity
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	/// <summary>
	/// Name is marked XmlIgnore, so the XML Name attribute reaches it through this string property,
	/// wrapped in a new StaticString.
	/// </summary>
	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name.ToString();
		}
		set
		{
			this.Name = new StaticString(value);
		}
	}

	GuiElement IGuiEntity.Gui
	{
		get
		{
			IGuiPanelHelper guiPanelHelper = Services.GetService<IGuiService>().GuiPanelHelper;
			global::Cyrotor.Diagnostics.Debug.Assert(guiPanelHelper != null, "Unable to access GuiPanelHelper");
			GuiElement element;
			// When no element is found, a warning is logged and the out value is still returned.
			if (!guiPanelHelper.TryGetGuiElement(this.Name, out element))
			{
				global::Cyrotor.Diagnostics.Debug.LogWarning("Cannot find a GuiElement for the terraform device {0}", new object[]
				{
					this.Name
				});
			}
			return element;
		}
	}

	public static readonly string ReadOnlyCategory = "MapBoost";

	public static readonly string ReadOnlyDefaultClass = "ClassEmpire";

	[XmlIgnore]
	public StaticString DefaultClass { get; protected set; }

	[XmlElement]
	public string[] TerrainTypeMappings { get; set; }

	[XmlElement]
	public int EffectDuration
	{
		get
		{
			return this.effectDuration;
		}
		set
		{
			this.effectDuration = value;
		}
	}

	[XmlElement(Type = typeof(MapBoostEffect), ElementName = "MapBoostEffect")]
	public MapBoostEffect[] MapBoostEffects { get; set; }

	public void GetValidEffects(Empire empire, out List<MapBoostEffect> effects)
	{
		effects = new List<MapBoostEffect>();
		// MapBoostEffects must be non-null, and an effect without prerequisites always passes.
		for (int i = 0; i < this.MapBoostEffects.Length; i++)
		{
			if (this.MapBoostEffects[i].CheckPrerequisites(empire))
			{
				effects.Add(this.MapBoostEffects[i]);
			}
		}
	}

	public void GetValidDescriptors(Empire empire, out List<SimulationDescriptorReference> descriptors)
	{
		descriptors = new List<SimulationDescriptorReference>();
		for (int i = 0; i < this.MapBoostEffects.Length; i++)
		{
			if (this.MapBoostEffects[i].CheckPrerequisites(empire))
			{
				// Two passing effects holding 2 and 1 references give a list of 3, in effect
				// order; each passing effect needs a non-null reference array.
				for (int j = 0; j < this.MapBoostEffects[i].SimulationDescriptorReferences.Length; j++)
				{
					descriptors.Add(this.MapBoostEffects[i].SimulationDescriptorReferences[j]);
				}
			}
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors(Empire empire)
	{
		List<SimulationDescriptorReference> source;
		this.GetValidDescriptors(empire, out source);
		// A new null array is passed by reference on each call, so no result is stored on this
		// definition.
		SimulationDescriptor[] array = null;
		return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(source.ToArray<SimulationDescriptorReference>(), ref array);
	}

	/// <summary>
	/// This value holds when the XML has no EffectDuration, and MapBoost treats -1 as lasting
	/// without countdown.
	/// </summary>
	private int effectDuration = -1;
}
