/*
 * Supplies a modifier value from a single operand, with no arithmetic of its own. The Value string
 * is evaluated once when it is assigned, and ComputeValue hands the precomputed result to the base
 * GetValue. A StaticString result is also kept as a property name, which the operand methods
 * report after the base operands.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
    public class SingleSimulationModifierDescriptor : SimulationModifierDescriptor
    {
        /// <summary>
        /// Excluded from XML because it is derived from Value rather than stored separately.
        /// </summary>
        [XmlIgnore]
        public object PrecomputedValue { get { return this.precomputedValue; } }

        [XmlAttribute("Value")]
        public string Value 
        { 
            get
            {
                if (this.precomputedValue is StaticString)
                {
                    return "$(" + this.precomputedValue + ")";
                }
                else
                {
                    return this.precomputedValue.ToString();
                }
            }
            set
            {
                this.precomputedValue = SimulationHelpers.Evaluate(value);
                if (this.precomputedValue is StaticString)
                {
                    this.valuePropertyName = this.precomputedValue as StaticString;
                }
            }
        }

        /// <summary>
        /// Has no initializer, so it stays null until Value is assigned.
        /// </summary>
        private object precomputedValue;

        private StaticString valuePropertyName = StaticString.Empty;

        public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
        {
            return this.GetValue(this.precomputedValue, context, source, propertyRefreshContext);
        }

        internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject context, SimulationModifierProvider provider)
        {
            if (!base.ForEachPropertyOperand(callback, context, provider))
            {
                return false;
            }

            // With a Handle of 0 there is no property name, so only the base operands are visited
            // and true is returned.
            if (this.valuePropertyName.Handle != 0)
            {
                return callback(this.valuePropertyName, context, provider);
            }

            return true;
        }

        internal override void FillListWithOperand(FastList_OperandReference operands)
        {
            if (this.valuePropertyName.Handle != 0)
            {
                operands.BinaryInsert(this.valuePropertyName);
            }
        }

        internal override void ClearListWithOperand(FastList_OperandReference operands)
        {
            // Removes the same name FillListWithOperand inserted, under the same non-zero Handle
            // check.
            if (this.valuePropertyName.Handle != 0)
            {
                operands.BinaryRemove(this.valuePropertyName);
            }
        }
    }
}
