/*
 * Computes a modifier as an operand value multiplied by the number of validated objects found
 * along CountPath. CountPath is set from XML through a string wrapper. The Value operand is
 * evaluated once when it is assigned, and a StaticString result is kept as a property name that
 * the operand methods report. NeedTagRefresh requests a refresh based on a flag in the owner's
 * Dirty field.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
    public class CountSimulationModifierDescriptor : SimulationModifierDescriptor
    {
        [XmlIgnore]
        public SimulationPath CountPath { get; set; }

        /// <summary>
        /// CountPath is serialised through this string form because the SimulationPath property
        /// itself is ignored by XmlSerializer.
        /// </summary>
        [XmlAttribute("CountPath")]
        public string XmlSerializableCountPath
        {
            get { return this.CountPath.ToString(); }
            set { this.CountPath = new SimulationPath(value); }
        }

        public object PrecomputedValue
        {
            get { return this.valuePrecomputedValue; }
        }

        [XmlAttribute("Value")]
        public string Value 
        { 
            get
            {
                if (this.valuePrecomputedValue is StaticString)
                {
                    return "$(" + this.valuePrecomputedValue + ")";
                }
                else
                {
                    return this.valuePrecomputedValue.ToString();
                }
            }
            set
            {
                this.valuePrecomputedValue = SimulationHelpers.Evaluate(value);
                if (this.valuePrecomputedValue is StaticString)
                {
                    this.valuePropertyName = this.valuePrecomputedValue as StaticString;
                }
            }
        }

        private object valuePrecomputedValue = 0;

        private StaticString valuePropertyName = StaticString.Empty;

        public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
        {
            float value = this.GetValue(this.valuePrecomputedValue, context, source, propertyRefreshContext);
            
            float count = 0;
            // IsBindOnSource picks the object the path is counted from: the source when it is set,
            // otherwise the context.
            if (this.IsBindOnSource)
            {
                count = this.CountPath.CountValidatedObjects(source);
            }
            else
            {
                count = this.CountPath.CountValidatedObjects(context);
            }

            // For example, a value of 2 with 3 validated objects gives 6, and no matching objects
            // gives 0 whatever the value.
            float result = value * count;

            return result;
        }

        internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject owner, SimulationModifierProvider provider)
        {
            // Unlike the other descriptors, this does not stop early: the value callback still
            // runs when the base returned false, and the two results are combined with &=.
            bool result = base.ForEachPropertyOperand(callback, owner, provider);

            if (this.valuePropertyName.Handle != 0)
            {
                result &= callback(this.valuePropertyName, owner, provider);
            }

            return result;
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
            if (this.valuePropertyName.Handle != 0)
            {
                operands.BinaryRemove(this.valuePropertyName);
            }
        }

        internal override bool NeedTagRefresh(SimulationObject owner, SimulationModifierProvider provider)
        {
            // A refresh is needed only when the 4 bit of the owner's Dirty flags is set; the
            // provider argument is not consulted.
            if ((owner.Dirty & 4u) > 0u)
            {
                return true;
            }

            return false;
        }
    }
}
