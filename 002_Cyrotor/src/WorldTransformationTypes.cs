/// <summary>
/// XML-bound definitions for resources and their conversions, read through System.Xml.Serialization
/// with string proxy properties that feed Cyrotor.StaticString values. A converter lists target
/// resources, each with a fixed modifier value or an interpreter expression that is tokenized once
/// on deserialization and evaluated later against a simulation object. A resource definition has a
/// type and a set of locations, and alias types resolve their name to the first location whose path
/// matches objects in a given context. Each location derives default simulation property names from
/// its Name, and an event args class carries a resource, a property name, a location and an amount.
/// </summary>
public class ResourceConverterDefinition : Cyrotor.Unity.Framework.IDatatableElement
{
	public ResourceConverterDefinition()
	{
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString Name { get; set; }

	[System.Xml.Serialization.XmlElementAttribute(typeof(ResourceConverterDefinition.ToConverter), ElementName = "ToConverter")]
	public ResourceConverterDefinition.ToConverter[] ToConverters { get; set; }
	/// <summary>
	/// String proxy so the serializer reads and writes Name as the ResourceName attribute; Name
	/// itself is excluded from XML.
	/// </summary>
	[System.Xml.Serialization.XmlAttributeAttribute("ResourceName")]
	public string XmlSerializationResourceName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}

	public class ToConverter
	{
		public ToConverter()
		{
		}

		[System.Xml.Serialization.XmlIgnoreAttribute]
		public Cyrotor.StaticString To { get; set; }

		/// <summary>
		/// String proxy for To, bound to the To attribute.
		/// </summary>
		[System.Xml.Serialization.XmlAttributeAttribute("To")]
		public string XmlSerializationResourceName
		{
			get
			{
				return this.To;
			}
			set
			{
				this.To = value;
			}
		}

		[System.Xml.Serialization.XmlElementAttribute("Modifier")]
		public ResourceConverterDefinition.ToConverter.ToConverterModifier Modifier { get; set; }

		/// <summary>
		/// Holds an interpreter expression as element text, evaluated through GetValue.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute("InterpreterModifier")]
		public ResourceConverterDefinition.ToConverter.ToConverterInterpreterModifier InterpreterModifier { get; set; }

		public class ToConverterModifier
		{
			public ToConverterModifier()
			{
			}

			[System.Xml.Serialization.XmlAttributeAttribute]
			public float Value { get; set; }
		}

		public class ToConverterInterpreterModifier
		{
			public ToConverterInterpreterModifier()
			{
			}

			[System.Xml.Serialization.XmlIgnoreAttribute]
			public Cyrotor.StaticString InterpreterModifier { get; private set; }

			[System.Xml.Serialization.XmlAttributeAttribute("InterpreterModifier")]
			public string XmlSerializableInterpreterModifier
			{
				get
				{
					return this.InterpreterModifier;
				}
				set
				{
					this.InterpreterModifier = value;
				}
			}

			/// <summary>
			/// Setting the element text also tokenizes it with Interpreter.InfixTransform, so
			/// GetValue reuses the tokens instead of parsing again; initialValue keeps the raw text
			/// for the getter and for warnings.
			/// </summary>
			[System.Xml.Serialization.XmlTextAttribute]
			public string XmlSerializableInterperterValue
			{
				get
				{
					return this.initialValue;
				}
				set
				{
					this.initialValue = value;
					this.interpreterTokens = Cyrotor.Unity.Simulation.Advanced.Interpreter.InfixTransform(value);
				}
			}

			/// <summary>
			/// Executes the stored tokens in the given context. A string result that parses as an
			/// invariant-culture float is accepted, so "12.5" yields 12.5f; any other non-float
			/// result, such as null or a boxed int, logs a warning and yields 0.
			/// </summary>
			public float GetValue(Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext)
			{
				object interpretedValue = Cyrotor.Unity.Simulation.Advanced.Interpreter.Execute(this.interpreterTokens, interpreterContext);
				
				float parsedValue;
				if (interpretedValue is string && float.TryParse((string)interpretedValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out parsedValue))
				{
					interpretedValue = parsedValue;
				}
				if (interpretedValue == null || !(interpretedValue is float))
				{
					Cyrotor.Diagnostics.LogWarning("The interpreter has return a null value. InitialValue={0}.", new object[]
					{
						this.initialValue
					});
					return 0f;
				}
				return (float)interpretedValue;
			}

			/// <summary>
			/// Wraps the simulation object in a new interpreter context; a null object throws
			/// ArgumentNullException before anything is evaluated.
			/// </summary>
			public float GetValue(Cyrotor.Unity.Simulation.SimulationObject contextSimulationObject)
			{
				if (contextSimulationObject == null)
				{
					throw new System.ArgumentNullException("contextSimulationObject");
				}
				Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext = new Cyrotor.Unity.Simulation.Advanced.InterpreterContext(contextSimulationObject);
				return this.GetValue(interpreterContext);
			}

			private object[] interpreterTokens;

			/// <summary>
			/// Starts empty so the getter and the GetValue warning have text even when no element
			/// text was read.
			/// </summary>
			private string initialValue = string.Empty;
		}
	}
}

public class ResourceDefinition : DatatableElement
{
	public ResourceDefinition()
	{
		this.SimulationEffects = null;
	}

	[System.Xml.Serialization.XmlElementAttribute(typeof(ResourceLocationDefinition), ElementName = "ResourceLocation")]
	public ResourceLocationDefinition[] ResourceLocationDefinitions { get; set; }

	[System.Xml.Serialization.XmlAttributeAttribute("Type")]
	public ResourceDefinition.Type ResourceType { get; set; }

	[System.Xml.Serialization.XmlElementAttribute(typeof(Cyrotor.Unity.Simulation.Advanced.SimulationEffect), ElementName = "SimulationEffect")]
	public Cyrotor.Unity.Simulation.Advanced.SimulationEffect[] SimulationEffects { get; set; }

	[System.Xml.Serialization.XmlAttributeAttribute]
	public bool CarryOverMigration { get; set; }

	/// <summary>
	/// Looks a resource up by name in the ResourceDefinition database; a missing database and a
	/// missing name both log an error and return null, so callers must handle null.
	/// </summary>
	public static ResourceDefinition GetResourceDefinition(Cyrotor.StaticString resourceName)
	{
		Cyrotor.Unity.Framework.IDatabase<ResourceDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ResourceDefinition>(false);
		if (database == null)
		{
			Cyrotor.Diagnostics.LogError("Cannot retrieve the resource definition database.");
			return null;
		}
		ResourceDefinition result;
		if (!database.TryGetValue(resourceName, out result))
		{
			Cyrotor.Diagnostics.LogError("Cannot retrieve the resource definition {0}.", new object[]
			{
				resourceName.ToString()
			});
			return null;
		}
		return result;
	}

	/// <summary>
	/// Alias and StaticAlias resources resolve to the Name of the first location whose LocationPath
	/// yields at least one validated object from context; other types, or no matching location,
	/// return the resource's own Name. For alias types ResourceLocationDefinitions must be non-null
	/// here.
	/// </summary>
	public Cyrotor.StaticString GetName(Cyrotor.Unity.Simulation.SimulationObject context)
	{
		if (this.ResourceType == ResourceDefinition.Type.Alias || this.ResourceType == ResourceDefinition.Type.StaticAlias)
		{
			for (int i = 0; i < this.ResourceLocationDefinitions.Length; i++)
			{
				ResourceLocationDefinition resourceLocationDefinition = this.ResourceLocationDefinitions[i];
				if (resourceLocationDefinition.LocationPath.GetValidatedObjects(context, Cyrotor.Path.PathNavigatorSemantic.None).Length > 0)
				{
					return resourceLocationDefinition.Name;
				}
			}
		}
		return this.Name;
	}

	public enum Type
	{
		Common,
		Strategic,
		Luxury,
		Alias,
		Gameplay,
		StaticAlias
	}
}

/// <summary>
/// Carries a location path and the simulation property names used for one resource location, with
/// defaults derived from Name.
/// </summary>
public class ResourceLocationDefinition
{
	public ResourceLocationDefinition()
	{
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString AccumulatorPropertyName { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.Unity.Simulation.SimulationPath LocationPath { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString MaximumResourceStockPropertyName { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString MinimumResourceStockPropertyName { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString Name
	{
		get
		{
			return this.name;
		}
	}

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString NetResourcePropertyName { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString ResourceCountPropertyName { get; set; }

	[System.Xml.Serialization.XmlIgnoreAttribute]
	public Cyrotor.StaticString ResourceStockPropertyName { get; set; }

	/// <summary>
	/// Null or empty element text is ignored here and in the other property-name setters below, so
	/// a default derived from Name is kept.
	/// </summary>
	[System.Xml.Serialization.XmlElementAttribute("AccumulatorPropertyName")]
	public string XmlSerializableAccumulatorPropertyName
	{
		get
		{
			return this.AccumulatorPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.AccumulatorPropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute("LocationPath")]
	public string XmlSerializableLocationPath
	{
		get
		{
			return this.LocationPath.ToString();
		}
		// Each assignment builds a new SimulationPath from the attribute text.
		set
		{
			this.LocationPath = new Cyrotor.Unity.Simulation.SimulationPath(value);
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("MaximumStockPropertyName")]
	public string XmlSerializableMaximumResourceStockPropertyName
	{
		get
		{
			return this.MaximumResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.MaximumResourceStockPropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("MinimumStockPropertyName")]
	public string XmlSerializableMinimumResourceStockPropertyName
	{
		get
		{
			return this.MinimumResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.MinimumResourceStockPropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("CountPropertyName")]
	public string XmlSerializableResourceCountPropertyName
	{
		get
		{
			return this.ResourceCountPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.ResourceCountPropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("NetPropertyName")]
	public string XmlSerializableResourceNetPropertyName
	{
		get
		{
			return this.NetResourcePropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.NetResourcePropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlElementAttribute("StockPropertyName")]
	public string XmlSerializableResourceStockPropertyNamePropertyName
	{
		get
		{
			return this.ResourceStockPropertyName;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				this.ResourceStockPropertyName = value;
			}
		}
	}

	[System.Xml.Serialization.XmlAttributeAttribute("Name")]
	public string XmlSerializableName {
		get
		{
			return this.name;
		}
		// Setting Name fills each derived property name that is still empty: for Name "Food" that
		// gives MaximumFoodStock, MinimumFoodStock, NetFood, FoodStock and FoodCount, while
		// AccumulatorPropertyName gets no default. The serializer reads attributes before child
		// elements, so explicit property-name elements overwrite these defaults afterwards.
		set
		{
			this.name = value;
			this.InititializeResourceLocationDefinition();
		}
	}

	private void InititializeResourceLocationDefinition()
	{
		if (!Cyrotor.StaticString.IsNullOrEmpty(this.Name))
		{
			if (Cyrotor.StaticString.IsNullOrEmpty(this.MaximumResourceStockPropertyName))
			{
				this.MaximumResourceStockPropertyName = "Maximum" + this.Name + "Stock";
			}
			if (Cyrotor.StaticString.IsNullOrEmpty(this.MinimumResourceStockPropertyName))
			{
				this.MinimumResourceStockPropertyName = "Minimum" + this.Name + "Stock";
			}
			if (Cyrotor.StaticString.IsNullOrEmpty(this.NetResourcePropertyName))
			{
				this.NetResourcePropertyName = "Net" + this.Name;
			}
			if (Cyrotor.StaticString.IsNullOrEmpty(this.ResourceStockPropertyName))
			{
				this.ResourceStockPropertyName = this.Name + "Stock";
			}
			if (Cyrotor.StaticString.IsNullOrEmpty(this.ResourceCountPropertyName))
			{
				this.ResourceCountPropertyName = this.Name + "Count";
			}
		}
	}

	private Cyrotor.StaticString name;
}

/// <summary>
/// Read-only payload holding a resource definition, a simulation property name, the simulation
/// object it applies to and an amount, all set once in the constructor.
/// </summary>
public class ResourcePropertyChangeEventArgs : System.EventArgs
{
	public ResourcePropertyChangeEventArgs(ResourceDefinition resourceDefinition, Cyrotor.StaticString resourcePropertyName, Cyrotor.Unity.Simulation.SimulationObject location, float amount)
	{
		this.Location = location;
		this.ResourceDefinition = resourceDefinition;
		this.ResourcePropertyName = resourcePropertyName;
		this.Amount = amount;
	}

	public Cyrotor.Unity.Simulation.SimulationObject Location { get; private set; }

	public ResourceDefinition ResourceDefinition { get; private set; }

	public Cyrotor.StaticString ResourcePropertyName { get; private set; }

	public float Amount { get; private set; }
}
