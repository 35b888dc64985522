/*
 * Shows a one-line list of simulation property values with their symbols. When the feature
 * description is read, each Property element adds a property name and a symbol, and the symbol
 * falls back to the property name. Matching is by index. OnShow reads each value from the
 * simulation object of a context that provides one. It appends "value symbol" pairs, separated by
 * two spaces, for each symbol the GUI service can format.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class PanelFeaturePropertiesValue : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	private List<StaticString> properties = new List<StaticString>();

	private List<StaticString> symbols = new List<StaticString>();

	private StringBuilder stringBuilder;

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		if (featureDescription.Name == "Property")
		{
			string propertyName = featureDescription.GetAttribute("Name");
			if (!string.IsNullOrEmpty(propertyName))
			{
				this.properties.Add(propertyName);
			}
			// A symbol is always added for a Property element; when the Symbol attribute is
			// missing or empty, the property name is used in its place.
			string symbol = featureDescription.GetAttribute("Symbol");
			if (!string.IsNullOrEmpty(symbol))
			{
				this.symbols.Add(symbol);
			}
			else
			{
				this.symbols.Add(propertyName);
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// The builder is created on load and reused across shows; OnShow empties it by setting its
		// length to zero.
		this.stringBuilder = new StringBuilder();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		this.Title.Text = string.Empty;
		SimulationObject simulationObject = null;
		if (base.context is IPropertyEffectFeatureProvider)
		{
			IPropertyEffectFeatureProvider propertyEffectFeatureProvider = base.context as IPropertyEffectFeatureProvider;
			simulationObject = propertyEffectFeatureProvider.GetSimulationObject();
			this.stringBuilder.Length = 0;
		}
		if (simulationObject != null)
		{
			string formattedSymbol = null;
			for (int i = 0; i < this.properties.Count; i++)
			{
				float propertyValue = simulationObject.GetPropertyValue(this.properties[i]);
				// Pairs whose symbol cannot be formatted are skipped; the spacing is added based
				// on the index, not on whether an earlier pair was written. For example, values 3
				// and 5 with symbols X and Y give "3 X  5 Y".
				if (base.GuiService.TryFormatSymbol((string)this.symbols[i], ref formattedSymbol, true))
				{
					if (i > 0)
					{
						this.stringBuilder.Append("  ");
					}
					this.stringBuilder.AppendFormat("{0} {1}", propertyValue, formattedSymbol);
				}
			}
			this.Title.Text = this.stringBuilder.ToString();
		}
		yield return base.OnShow(parameters);
	}
}
