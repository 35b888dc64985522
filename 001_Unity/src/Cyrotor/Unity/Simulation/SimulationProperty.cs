/*
 * Float properties of simulation objects and the descriptors that configure them. The abstract
 * property holds its descriptor, operand lists and the modifier providers acting on it. The
 * default kind stores a base value and a value clamped to the descriptor's limits. The
 * proportional kind stores only a ratio between a minimum and maximum, each either a constant or a
 * property name read from a context object. Descriptors come from XML attributes, and string
 * properties convert limits and bounds to and from their typed forms.
 */
namespace Cyrotor.Unity.Simulation
{
    using System;
    using System.Xml.Serialization;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation.Advanced;
    using UnityEngine;
    using Debug = UnityEngine.Debug;
    using Cyrotor.Collections;

    /// <summary>
    /// The base value starts from the descriptor, and the value is the clamped form of whatever the
    /// caller assigns.
    /// </summary>
    public class SimulationProperty_DefaultProperty : SimulationProperty
    {
        #region Fields

        private float baseValue;

        /// <summary>
        /// Set once the base value changes. It makes the property serializable even when the
        /// descriptor is neither serializable nor sealed.
        /// </summary>
        private bool baseValueWasModified;

        private float value;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationProperty"/> class.
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        public SimulationProperty_DefaultProperty(SimulationPropertyDescriptor propertyDescriptor)
            : base(propertyDescriptor)
        {
            this.baseValue = propertyDescriptor.BaseValue;
        }

        #endregion

        #region Properties

        public override float BaseValue
        {
            get
            {
                return this.baseValue;
            }

            internal set
            {
                // Assigning an equal value does not raise the modified flag, so writing back the
                // descriptor's own base value keeps the property unserialized.
                if (this.baseValue != value)
                {
                    this.baseValueWasModified = true;
                    this.baseValue = value;
                }
            }
        }

        public override bool IsSerializable
        {
            get
            {
                // Sealed descriptors also count as serializable.
                return this.baseValueWasModified || (this.InternalPropertyDescriptor.IsSerializable || this.InternalPropertyDescriptor.IsSealed);
            }
        }

        public override float Value
        {
            get
            {
                return this.value;
            }

            set
            {
                // The unclamped value is kept in ComputedValue, while Value returns the clamped
                // one. For example, limits 0 and 10 with 12 assigned give ComputedValue 12 and
                // Value 10.
                this.ComputedValue = value;
                this.value = Mathf.Min(this.InternalPropertyDescriptor.MaxValue, Mathf.Max(this.InternalPropertyDescriptor.MinValue, value));
            }
        }

        #endregion

        #region Public Methods

        public override void CloneProperty(SimulationProperty propertyToClone)
        {
            // Only the base value is copied, and it goes through the setter, so the modified flag
            // rises when the two values differ.
            this.BaseValue = propertyToClone.BaseValue;
        }

        #endregion

        #region Methods

        internal override bool NeedTagRefresh(SimulationObject owner)
        {
            // Returns true as soon as any provider's modifier descriptor reports that it needs a
            // tag refresh for the owner.
            for (int i = this.InternalModifierProviders.Count, j = 0; j < i; j++)
            {
                SimulationModifierProvider provider = this.InternalModifierProviders.Data[j];
                if (provider.InternalModifierDescriptor.NeedTagRefresh(owner, provider))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }

    /// <summary>
    /// Only a ratio between a minimum and a maximum is stored. The value is recomputed on every
    /// read, so it follows the current values of any bound properties on the context object.
    /// </summary>
    public class SimulationProperty_Proportional : SimulationProperty
    {
        #region Fields

        private float currentRatio;

        private SimulationPropertyDescriptor_Proportional proportionalDescriptor;

        private SimulationObject context;

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationProperty"/> class.
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        /// <param name="context">The object whose properties give the limits.</param>
        public SimulationProperty_Proportional(SimulationPropertyDescriptor_Proportional propertyDescriptor, SimulationObject context)
            : base(propertyDescriptor)
        {
            this.proportionalDescriptor = propertyDescriptor;
            // With the descriptor's default ratio of 1, the value starts at the maximum.
            this.currentRatio = propertyDescriptor.StartingRatio;
            this.context = context;

            // Bounds given as property names are added to this property's operands with
            // BinaryInsert. Constant bounds are floats, so the cast yields null and nothing is
            // added for them.
            StaticString precomputedExpression = propertyDescriptor.PrecomputedMaximum as StaticString;
            if (!StaticString.IsNullOrEmpty(precomputedExpression))
            {
                this.InternalOperands.BinaryInsert(precomputedExpression);
            }

            precomputedExpression = propertyDescriptor.PrecomputedMinimum as StaticString;
            if (!StaticString.IsNullOrEmpty(precomputedExpression))
            {
                this.InternalOperands.BinaryInsert(precomputedExpression);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the base value.
        /// </summary>
        /// <value>The base value.</value>
        public override float BaseValue
        {
            get
            {
                // Base value and value are the same derived number, and setting the base value
                // converts it back to a ratio.
                return this.Value;
            }

            internal set
            {
                this.SetRatioValueFromFloatValue(value);
            }
        }

        public override bool IsSerializable
        {
            get
            {
                // Always serializable, since the ratio is its only state.
                return true;
            }
        }

        public override float Value
        {
            get
            {
                return this.GetFloatValueFromCurrentRatio();
            }

            set
            {
                // do nothing, the computed value is the ratio.
            }
        }

        internal SimulationPropertyDescriptor_Proportional ProportionalDescriptor
        {
            get
            {
                return this.proportionalDescriptor;
            }
        }

        /// <summary>
        /// Gets of internal Ratio property. This is the serialized data.
        /// </summary>
        /// <value>The ratio.</value>
        internal float Ratio
        {
            get
            {
                return this.currentRatio;
            }

            set
            {
                this.currentRatio = value;
            }
        }

        #endregion

        #region Public Methods

        public override void CloneProperty(SimulationProperty propertyToClone)
        {
            Diagnostics.Assert(propertyToClone is SimulationProperty_Proportional);
            this.Ratio = (propertyToClone as SimulationProperty_Proportional).Ratio;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The ratio is serialized, not the derived value, so the value is rebuilt from whatever
        /// the bounds are at load time.
        /// </summary>
        internal override float GetSerializedValue()
        {
            return this.Ratio;
        }

        /// <summary>
        /// Never asks for a tag refresh.
        /// </summary>
        internal override bool NeedTagRefresh(SimulationObject owner)
        {
            bool tagRefresh = false;
            return tagRefresh;
        }

        internal override void SetSerializedBaseValue(float value)
        {
            // Writes the ratio directly, without the conversion done by the BaseValue setter.
            this.currentRatio = value;
        }

        /// <summary>
        /// Gets the float value from current ratio.
        /// </summary>
        /// <returns>The float value in respect of the ratio in these limits.</returns>
        private float GetFloatValueFromCurrentRatio()
        {
            float min = GetFloatValueFromPrecomptedValue(this.proportionalDescriptor.PrecomputedMinimum);
            float max = GetFloatValueFromPrecomptedValue(this.proportionalDescriptor.PrecomputedMaximum);

            // Linear interpolation: bounds 20 and 100 with ratio 0.25 give 20 + 0.25 × 80 = 40.
            return min + (this.currentRatio * (max - min));
        }

        /// <summary>
        /// Gets the float value from precomputed value.
        /// </summary>
        /// <param name="precomputedValue">The precomputed value.</param>
        /// <returns>The float value of the expression or the constant.</returns>
        private float GetFloatValueFromPrecomptedValue(object precomputedValue)
        {
            // A bound is either a float constant or a property name whose value is read from the
            // context object. Any other kind of object counts as 0.
            if (precomputedValue is float)
            {
                return (float)precomputedValue;
            }

            if (precomputedValue is StaticString)
            {
                return this.context.Unsafe_GetPropertyValue(precomputedValue as StaticString);
            }

            return 0f;
        }

        /// <summary>
        /// Sets the ratio value from float value.
        /// </summary>
        /// <param name="value">The float value.</param>
        private void SetRatioValueFromFloatValue(float value)
        {
            float min = GetFloatValueFromPrecomptedValue(this.proportionalDescriptor.PrecomputedMinimum);
            float max = GetFloatValueFromPrecomptedValue(this.proportionalDescriptor.PrecomputedMaximum);

            // A zero maximum or equal bounds set the ratio to 1 instead of dividing. Otherwise
            // bounds 20 and 100 with value 60 give (60 − 20) / 80 = 0.5. Nothing clamps the
            // result, so values outside the bounds give ratios outside 0 to 1.
            if (max == 0 || (max - min) == 0)
            {
                this.currentRatio = 1f;
                return;
            }

            this.currentRatio = (value - min) / (max - min);
        }
        #endregion
    }

    /// <summary>
    /// Represents an single float simulation property
    /// </summary>
    public abstract class SimulationProperty : IDisposable, IEquatable<SimulationProperty>, IComparable<StaticString>
    {
        #region Fields

        /// <summary>
        /// A copy of the descriptor's name taken at construction. CompareTo uses it, and it is kept
        /// after Dispose clears the descriptor.
        /// </summary>
        internal StaticString InternalPropertyName;

        internal SimulationPropertyDescriptor InternalPropertyDescriptor;

        /// <summary>
        /// The default kind's Value setter writes this before clamping; the proportional kind never
        /// writes it.
        /// </summary>
        protected internal float ComputedValue;

        #endregion

        #region Properties

        public abstract float BaseValue
        {
            get;
            internal set;
        }

        public abstract float Value
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        public abstract void CloneProperty(SimulationProperty propertyToClone);

        #endregion

        #region Methods

        internal abstract bool NeedTagRefresh(SimulationObject owner);

        #endregion

        #region Fields
        /// <summary>
        /// Operands this property depends on: the first list holds those from its own object and
        /// the second those from other objects. AddProviderOperands and RemoveProviderOperands fill
        /// and clear them per provider.
        /// </summary>
        internal FastList_OperandReference InternalOperands = new FastList_OperandReference();
        internal FastList_OperandReference InternalOtherObjectOperands = new FastList_OperandReference();
        /// <summary>
        /// Providers currently modifying this property. Dispose disposes each one and drops the
        /// list, after which ModifierProviders returns null.
        /// </summary>
        internal FastList_Provider InternalModifierProviders = new FastList_Provider();
        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulationProperty"/> class.
        /// </summary>
        /// <param name="propertyDescriptor">The property descriptor.</param>
        public SimulationProperty(SimulationPropertyDescriptor propertyDescriptor)
        {
            this.InternalPropertyDescriptor = propertyDescriptor;
            this.InternalPropertyName = propertyDescriptor.Name;
        }

        #endregion

        #region Properties

        public virtual bool IsSerializable
        {
            get
            {
                return false;
            }
        }

        public FastList_Provider ModifierProviders
        {
            get
            {
                return this.InternalModifierProviders;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public StaticString Name
        {
            get
            {
                return this.InternalPropertyDescriptor.Name;
            }
        }

        /// <summary>
        /// Gets the property descriptor.
        /// </summary>
        /// <value>The property descriptor.</value>
        public SimulationPropertyDescriptor PropertyDescriptor
        {
            get
            {
                return this.InternalPropertyDescriptor;
            }
        }
        #endregion

        #region Implemented Interfaces

        #region IComparable<StaticString>

        /// <summary>
        /// Compares the current instance with another property name and returns an
        /// integer that indicates whether the current instance precedes, follows, or
        /// occurs in the same position in the sort order as the other property name.
        /// </summary>
        /// <param name="otherName">A property name to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared.
        /// </returns>
        public int CompareTo(StaticString otherName)
        {
            // Orders by the name's integer handle rather than its text, e.g. handles 7 and 3 give
            // 1.
            int handle = this.InternalPropertyName.Handle;

            if (handle > otherName.Handle)
            {
                return 1;
            }

            if (handle < otherName.Handle)
            {
                return -1;
            }

            return 0;
        }

        #endregion

        #region IDisposable

        public virtual void Dispose()
        {
            // The descriptor is cleared here, and Name reads through the descriptor, so Name must
            // not be used after Dispose.
            this.InternalPropertyDescriptor = null;
            if (this.InternalModifierProviders != null)
            {
                for (int i = 0; i < this.InternalModifierProviders.Count; i++)
                {
                    this.InternalModifierProviders.Data[i].Dispose();
                }

                this.InternalModifierProviders = null;
            }
        }

        #endregion

        #region IEquatable<SimulationProperty>

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>True if the both properties are equals. (mean: other has the same reference than this).</returns>
        public bool Equals(SimulationProperty other)
        {
            // Identity only: two properties with the same name and values are still unequal.
            return ReferenceEquals(this, other);
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// By default serialization reads and writes the base value. The proportional kind
        /// overrides both to use its ratio.
        /// </summary>
        internal virtual float GetSerializedValue()
        {
            return this.BaseValue;
        }

        internal virtual void SetSerializedBaseValue(float value)
        {
            this.BaseValue = value;
        }

        #endregion
        
        #region Methodes

        internal void AddProviderOperands(SimulationModifierProvider provider, bool isExtern)
        {
            // isExtern chooses which operand list the modifier descriptor fills. Removal must pass
            // the same flag to clear the same list.
            if (isExtern)
            {
                provider.InternalModifierDescriptor.FillListWithOperand(this.InternalOtherObjectOperands);
            }
            else
            {
                provider.InternalModifierDescriptor.FillListWithOperand(this.InternalOperands);
            }
        }

        internal void RemoveProviderOperands(SimulationModifierProvider provider, bool isExtern)
        {
            if (isExtern)
            {
                provider.InternalModifierDescriptor.ClearListWithOperand(this.InternalOtherObjectOperands);
            }
            else
            {
                provider.InternalModifierDescriptor.ClearListWithOperand(this.InternalOperands);
            }
        }
        #endregion
    }

    /// <summary>
    /// XML-configured settings for one property: base value, limits, composition and rounding. The
    /// defaults are base 0, limits 0 to float.MaxValue, and not sealed.
    /// </summary>
    public class SimulationPropertyDescriptor
    {
        #region Constructors/Destructors

        public SimulationPropertyDescriptor()
        {
            this.BaseValue = 0f;
            this.IsSealed = false;
            this.InternalComposition = SimulationPropertyComposition.None;
            this.RoundingFunction = SimulationPropertyRoundingFunction.None;
            this.MinValue = 0f;
            this.MaxValue = float.MaxValue;
        }

        public SimulationPropertyDescriptor(string name)
            : this()
        {
            this.Name = (StaticString)name;
        }
        #endregion

        #region Properties

        [XmlAttribute]
        public virtual float BaseValue
        {
            get;
            set;
        }

        [XmlAttribute(AttributeName = "Composition")]
        public SimulationPropertyComposition Composition
        {
            get
            {
                return this.InternalComposition;
            }

            set
            {
                this.InternalComposition = value;
            }
        }

        [XmlAttribute(AttributeName = "RoundingFunction")]
        public SimulationPropertyRoundingFunction RoundingFunction { get; set; }

        [XmlAttribute]
        public virtual bool IsSealed { get; set; }

        [XmlAttribute]
        public bool IsSerializable { get; set; }

        /// <summary>
        /// The limits can be set only through their string XML attributes.
        /// </summary>
        [XmlIgnore]
        public virtual float MaxValue { get; private set; }

        [XmlIgnore]
        public virtual float MinValue { get; private set; }

        [XmlIgnore]
        public StaticString Name { get; private set; }

        [XmlAttribute(AttributeName="Name")]
        public string XmlSerializableName
        {
            get { return this.Name.ToString(); }
            // Name is ignored by XML and is set only here and in the name constructor.
            set { this.Name = new StaticString(value); }
        }

        [XmlAttribute(AttributeName = "MaxValue")]
        public virtual string XmlSerializableMaxValue
        {
            get
            {
                // float.MaxValue is written as an empty string, and an empty string reads back as
                // float.MaxValue, so the unlimited default round-trips.
                if (System.Math.Abs(this.MaxValue - float.MaxValue) < float.Epsilon)
                {
                    return string.Empty;
                }

                return this.MaxValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            set
            {
                if (value == string.Empty)
                {
                    this.MaxValue = float.MaxValue;
                }
                else
                {
                    float maxValue;
                    // If parsing fails, TryParse leaves 0, so unparsable text sets the maximum to
                    // 0.
                    float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out maxValue);
                    this.MaxValue = maxValue;
                }
            }
        }
        
        [XmlAttribute(AttributeName = "MinValue")]
        public virtual string XmlSerializableMinValue
        {
            get
            {
                // float.MinValue is written and read as the word Negative. Any other text goes
                // through float.Parse, which throws on unparsable input.
                if (this.MinValue == float.MinValue)
                {
                    return "Negative";
                }
                return this.MinValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                if (value == "Negative")
                {
                    this.MinValue = float.MinValue;
                }
                else
                {
                    this.MinValue = float.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        #endregion

        #region Fields

        internal SimulationPropertyComposition InternalComposition;

        #endregion
        
    }

    /// <summary>
    /// A descriptor for proportional properties. Its bounds are given as text and stored as
    /// evaluated objects. The defaults are ratio 1 with bounds 0 and 1, and it reports itself as
    /// sealed.
    /// </summary>
    public class SimulationPropertyDescriptor_Proportional : SimulationPropertyDescriptor
    {
        #region Constructors/Destructors

        public SimulationPropertyDescriptor_Proportional()
        {
            this.StartingRatio = 1;
            this.PrecomputedMaximum = 1.0f;
            this.PrecomputedMinimum = 0f;
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public override bool IsSealed
        {
            // Reports true whatever is assigned, and XmlIgnore keeps it out of XML.
            get
            {
                return true;
            }
        }

        [XmlAttribute]
        public string Maximum
        {
            get
            {
                // Name bounds are written inside $( ) and constant bounds as plain text. The
                // setter stores whatever SimulationHelpers.Evaluate returns for the text.
                if (this.PrecomputedMaximum is StaticString)
                {
                    return ("$(" + this.PrecomputedMaximum + ")");
                }

                return this.PrecomputedMaximum.ToString();
            }

            set
            {
                this.PrecomputedMaximum = SimulationHelpers.Evaluate(value);
            }
        }

        [XmlAttribute]
        public string Minimum
        {
            get
            {
                if (this.PrecomputedMinimum is StaticString)
                {
                    return ("$(" + this.PrecomputedMinimum + ")");
                }

                return this.PrecomputedMinimum.ToString();
            }

            set
            {
                this.PrecomputedMinimum = SimulationHelpers.Evaluate(value);
            }
        }

        [XmlIgnore]
        public object PrecomputedMaximum
        {
            get;
            private set;
        }

        [XmlIgnore]
        public object PrecomputedMinimum
        {
            get;
            private set;
        }

        /// <summary>
        /// The initial ratio copied into each proportional property at construction.
        /// </summary>
        [XmlAttribute]
        public float StartingRatio
        {
            get;
            set;
        }
        #endregion
    }
}
