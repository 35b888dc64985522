/*
 * Shows a table of attribute values for a unit or simulation object, with the rows taken from a
 * GUI attributes definition chosen by class name. The class name comes from the feature's XML
 * description or from ForceAttributesClass, and OnLoad reads that definition and reserves one
 * table row per attribute. OnShow picks an attribute provider from the context and sets the title
 * and tint for embarked units. It then calls RefreshContent, which fills the rows through
 * RefreshAttribute and resizes the panel. The provider is held from show until hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureAttributes : GuiPanelFeature
{
	public PanelFeatureAttributes()
	{
	}

	public override StaticString InternalName
	{
		get
		{
			return "Attributes";
		}
		protected set
		{
		}
	}

	/// <summary>
	/// Stores the class for later loads; the list is reloaded at once only when it already has
	/// entries, so a call on an empty list just stores the name. If the new class is not in the
	/// database, the list is left cleared.
	/// </summary>
	public void ForceAttributesClass(StaticString attributesClass)
	{
		this.defaultClass = attributesClass;
		if (this.attributeNames.Count > 0)
		{
			this.attributeNames.Clear();
			IDatabase<GuiAttributesDefinition> database = Databases.GetDatabase<GuiAttributesDefinition>(false);
			if (database != null && database.ContainsKey(this.defaultClass))
			{
				GuiAttributesDefinition attributesDefinition = database.GetValue(this.defaultClass);
				this.attributeNames.AddRange(attributesDefinition.Attributes);
				this.AttributesTable.ReserveChildren(this.attributeNames.Count, this.AttributePrefab, "Item");
			}
		}
	}

	public void RefreshContent()
	{
		// Heights are reset after the rows are refreshed and before ArrangeChildren lays them out,
		// so the table height is recomputed from the current rows.
		this.AttributesTable.RefreshChildrenIList(this.attributeNames, this.refreshAttributeDelegate, true, false);
		this.AttributesTable.Height = 0f;
		this.AttributesTable.ArrangeChildren();
		int visibleChildCount = this.AttributesTable.ComputeVisibleChildren();
		// With no visible rows only the top margin is kept, so an empty table collapses to its
		// padding.
		if (visibleChildCount > 0)
		{
			base.AgeTransform.Height = this.AttributesTable.PixelMarginTop + this.AttributesTable.Height + this.AttributesTable.PixelMarginBottom;
		}
		else
		{
			base.AgeTransform.Height = this.AttributesTable.PixelMarginTop;
		}
	}

	protected override void DeserializeFeatureDescription(XmlElement featureDescription)
	{
		base.DeserializeFeatureDescription(featureDescription);
		// Only a description element named Class sets the class; an empty or missing Name
		// attribute keeps the previous class.
		if (featureDescription.Name == "Class")
		{
			string className = featureDescription.GetAttribute("Name");
			if (!string.IsNullOrEmpty(className))
			{
				this.defaultClass = className;
			}
		}
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		this.refreshAttributeDelegate = new AgeTransform.RefreshTableItem<GuiAttributesDefinition.PanelFeatureAttributeDescription>(this.RefreshAttribute);
		IDatabase<GuiAttributesDefinition> attributeDefinitionDatatable = Databases.GetDatabase<GuiAttributesDefinition>(false);
		// If the database or class entry is missing, the list and table are left as they were.
		if (attributeDefinitionDatatable != null && attributeDefinitionDatatable.ContainsKey(this.defaultClass))
		{
			this.attributeNames.Clear();
			GuiAttributesDefinition attributeDefinition = attributeDefinitionDatatable.GetValue(this.defaultClass);
			this.attributeNames.AddRange(attributeDefinition.Attributes);
			this.AttributesTable.ReserveChildren(this.attributeNames.Count, this.AttributePrefab, "Item");
		}
		yield break;
	}

	protected override void OnUnload()
	{
		this.refreshAttributeDelegate = null;
		base.OnUnload();
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		// Title and tint are reset to the non-embarked look on each show before the embarked check
		// below.
		if (this.AttributesTitle != null)
		{
			this.AttributesTitle.Text = "%FeatureAttributesTitle";
			this.AttributesBackground.TintColor = this.NonEmbarkedBackgroundColor;
		}
		if (this.context is IAttributeFeatureProvider)
		{
			this.attributeFeatureProvider = (this.context as IAttributeFeatureProvider);
			GuiUnit guiUnit = this.context as GuiUnit;
			if (guiUnit != null)
			{
				if (guiUnit.Unit != null || guiUnit.UnitSnapshot != null)
				{
					if (this.AttributesTitle != null)
					{
						// Either a live unit or a snapshot marked as embarked switches the title
						// and tint; this sits inside the title null check, so without a title
						// label the tint is not changed.
						if ((guiUnit.Unit != null && guiUnit.Unit.Embarked) || (guiUnit.UnitSnapshot != null && guiUnit.UnitSnapshot.Embarked))
						{
							this.AttributesTitle.Text = "%FeatureAttributesEmbarkedTitle";
							this.AttributesBackground.TintColor = this.EmbarkedBackgroundColor;
						}
					}
				}
			}
		}
		else if (this.context is SimulationObjectWrapper)
		{
			// A simulation object that is not itself a provider is wrapped so its property values
			// serve as attribute values.
			PanelFeatureAttributes.AttributeProviderWrapper attributeProviderWrapper = new PanelFeatureAttributes.AttributeProviderWrapper();
			attributeProviderWrapper.Wrapper = (this.context as SimulationObjectWrapper);
			this.attributeFeatureProvider = attributeProviderWrapper;
		}
		this.RefreshContent();
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		// After hide, a call to RefreshContent passes a null provider to each row.
		this.attributeFeatureProvider = null;
		yield break;
	}

	private void RefreshAttribute(AgeTransform tableitem, GuiAttributesDefinition.PanelFeatureAttributeDescription attribute, int index)
	{
		FeatureItemAttribute featureItemAttribute = tableitem.GetComponent<FeatureItemAttribute>();
		featureItemAttribute.SetContent(attribute.Value, attribute.MaximumValue, base.GuiService.GuiPanelHelper, this.attributeFeatureProvider);
	}

	public AgeTransform AttributesTable;

	public Transform AttributePrefab;

	public AgePrimitiveLabel AttributesTitle;

	public AgePrimitiveImage AttributesBackground;

	/// <summary>
	/// Background tints: bluish when embarked, grey otherwise.
	/// </summary>
	public Color EmbarkedBackgroundColor = new Color(0.3137f, 0.3137f, 1f);

	public Color NonEmbarkedBackgroundColor = new Color(0.3137f, 0.3137f, 0.3137f);

	private StaticString defaultClass = StaticString.Empty;

	private List<GuiAttributesDefinition.PanelFeatureAttributeDescription> attributeNames = new List<GuiAttributesDefinition.PanelFeatureAttributeDescription>();

	private AgeTransform.RefreshTableItem<GuiAttributesDefinition.PanelFeatureAttributeDescription> refreshAttributeDelegate;

	private IAttributeFeatureProvider attributeFeatureProvider;

	private class AttributeProviderWrapper : IAttributeFeatureProvider
	{
		public AttributeProviderWrapper()
		{
		}

		public SimulationObjectWrapper Wrapper { get; set; }

		public float GetAttributeValue(StaticString attributeName)
		{
			return this.Wrapper.GetPropertyValue(attributeName);
		}

		public float GetAttributeDelta(StaticString attributeName)
		{
			// A wrapped simulation object reports zero change for every attribute.
			return 0f;
		}
	}
}
