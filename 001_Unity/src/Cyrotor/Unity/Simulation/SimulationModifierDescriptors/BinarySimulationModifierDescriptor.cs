/*
 * Computes a modifier value by combining two operands with an arithmetic operation read from XML.
 * Each operand arrives as a string, is evaluated once by SimulationHelpers.Evaluate into a
 * precomputed value, and is also kept as a property name when that value is a StaticString.
 * ComputeValue resolves both precomputed values through the base GetValue and then applies the
 * operation. ForEachPropertyOperand, FillListWithOperand and ClearListWithOperand expose only the
 * property-name operands to the rest of the simulation.
 */
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyrotor.Unity.Simulation.SimulationModifierDescriptors
{
    public class BinarySimulationModifierDescriptor : SimulationModifierDescriptor
    {
        [XmlAttribute("BinaryOperation")]
        public ModifierOperation BinaryOperation { get { return this.binaryOperation; } set { this.binaryOperation = value; } }

        /// <summary>
        /// Reading returns a StaticString operand wrapped in $( ) and any other value through
        /// ToString; the setter evaluates the string once, so ComputeValue never has to parse it.
        /// </summary>
        [XmlAttribute("Left")]
        public string Left 
        {
            get
            {
                if (this.leftPrecomputedValue is StaticString)
                {
                    return "$(" + this.leftPrecomputedValue + ")";
                }
                else
                {
                    return this.leftPrecomputedValue.ToString();
                }
            }
            set
            {
                this.leftPrecomputedValue = SimulationHelpers.Evaluate(value);
                // Only a StaticString result is recorded as a property name, which the
                // operand-list methods below then report.
                if (this.leftPrecomputedValue is StaticString)
                {
                    this.leftPropertyName = this.leftPrecomputedValue as StaticString;
                }
            }
        }

        public object LeftPrecomputedValue { get { return this.leftPrecomputedValue; } }

        [XmlAttribute("Right")]
        public string Right
        {
            get
            {
                if (this.rightPrecomputedValue is StaticString)
                {
                    return "$(" + this.rightPrecomputedValue + ")";
                }
                else
                {
                    return this.rightPrecomputedValue.ToString();
                }
            }
            set
            {
                this.rightPrecomputedValue = SimulationHelpers.Evaluate(value);
                if (this.rightPrecomputedValue is StaticString)
                {
                    this.rightPropertyName = this.rightPrecomputedValue as StaticString;
                }
            }

        }

        public object RightPrecomputedValue { get { return this.rightPrecomputedValue; } }

        [SerializeField]
        private ModifierOperation binaryOperation;

        /// <summary>
        /// Both operands hold 0 until a Left or Right attribute is assigned.
        /// </summary>
        private object leftPrecomputedValue = 0;

        private object rightPrecomputedValue = 0;

        private StaticString leftPropertyName = StaticString.Empty;

        private StaticString rightPropertyName = StaticString.Empty;

        public override float ComputeValue(SimulationObject context, SimulationObject source, SimulationPropertyRefreshContext propertyRefreshContext)
        {
            float left = this.GetValue(this.leftPrecomputedValue, context, source, propertyRefreshContext);
            float right = this.GetValue(this.rightPrecomputedValue, context, source, propertyRefreshContext);

            float result = 0;

            switch (this.BinaryOperation)
            {
                case ModifierOperation.Addition:
                    result = left + right;
                    break;
                case ModifierOperation.Subtraction:
                    result = left - right;
                    break;
                case ModifierOperation.Multiplication:
                    result = left * right;
                    break;
                case ModifierOperation.Division:
                    // A zero divisor skips the division and leaves result at 0, so 5 / 0 yields 0.
                    if (right != 0)
                    {
                        result = left / right;
                    }
                    break;
                case ModifierOperation.Power:
                    result = Mathf.Pow(left, right);
                    break;
                // Percent is the plain product with no division by 100: left 50 and right 0.2 give
                // 10, while right 20 gives 1000.
                case ModifierOperation.Percent:
                    result = (left * right);
                    break;
                // On a tie, Maximum and Minimum both return left.
                case ModifierOperation.Maximum:
                    result = (left < right) ? right : left;
                    break;
                case ModifierOperation.Minimum:
                    result = (left > right) ? right : left;
                    break;
                // An unrecognised operation is logged, and the result stays 0.
                default:
                    Diagnostics.LogError("Not supported operation {0}.", this.binaryOperation);
                    break;
            }

            return result;
        }

        internal override bool ForEachPropertyOperand(ForEachPropertyOperandFunction callback, SimulationObject owner, SimulationModifierProvider provider)
        {
            if (!base.ForEachPropertyOperand(callback, owner, provider))
            {
                return false;
            }

            // Operands are offered after the base ones, left before right; the first callback that
            // returns false stops the walk and makes this method return false, and names with
            // Handle 0 are skipped.
            if (this.leftPropertyName.Handle != 0)
            {
                if (!callback(this.leftPropertyName, owner, provider))
                {
                    return false;
                }
            }

            if (this.rightPropertyName.Handle != 0)
            {
                return callback(this.rightPropertyName, owner, provider);
            }

            return true;
        }

        internal override void FillListWithOperand(FastList_OperandReference operands)
        {
            // Left is inserted before right with BinaryInsert, and only names with a non-zero
            // Handle are added.
            if (this.leftPropertyName.Handle != 0)
            {
                operands.BinaryInsert(this.leftPropertyName);
            }

            if (this.rightPropertyName.Handle != 0)
            {
                operands.BinaryInsert(this.rightPropertyName);
            }
        }

        internal override void ClearListWithOperand(FastList_OperandReference operands)
        {
            // Removal runs right then left, the reverse of FillListWithOperand, and skips the same
            // Handle 0 names.
            if (this.rightPropertyName.Handle != 0)
            {
                operands.BinaryRemove(this.rightPropertyName);
            }

            if (this.leftPropertyName.Handle != 0)
            {
                operands.BinaryRemove(this.leftPropertyName);
            }
        }
    }
}
