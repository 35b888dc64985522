/*
 * Condition that tests one DefConContext field, chosen by its Name. Numeric names pass when the
 * value lies in the half-open range (LimitMin, LimitMax]. Boolean names pass when the fact equals
 * IsTrue. Unknown names always pass. The limits default to the float extremes, so a limit left
 * unset does not restrict anything.
 */
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;

#region AIMinorEmpireDefConDefinition

    #region SimpleCondition

    public class SimpleCondition : ICondition
    {
        #region Constructors and Finalizer

        public SimpleCondition()
        {
            // With these defaults, a numeric check passes for any finite value until the XML sets
            // a limit.
            this.LimitMax = float.MaxValue;
            this.LimitMin = float.MinValue;
        }

        #endregion Constructors and Finalizer

        #region Properties

        [XmlAttribute]
        public bool IsTrue { get; set; }

        [XmlAttribute]
        public float LimitMax { get; set; }

        [XmlAttribute]
        public float LimitMin { get; set; }

        #endregion Properties

        #region Methods

        public override bool Check(AILayer_Defcon.DefConContext context)
        {
            switch (this.XmlSerializableName)
            {
                case "ColonizedNeighbours":
                    // For example, with LimitMin 1 and LimitMax 3, counts of 2 and 3 pass but 1
                    // fails. With only LimitMin 0 set, any count above zero passes.
                    return (context.NumberOfColonizedNeighbours > this.LimitMin) && (context.NumberOfColonizedNeighbours <= this.LimitMax);

                case "DestroyedVillages":
                    return (context.NumberOfDestroyedVillages > this.LimitMin) && (context.NumberOfDestroyedVillages <= this.LimitMax);

                case "IsPlayerCityInRegion":
                    return context.IsPlayerCityPresent == this.IsTrue;

                case "IsRegionExplored":
                    return context.IsRegionExplored == this.IsTrue;

                case "IsPlayerArmyInRegion":
                    return context.IsPlayerArmyPresent == this.IsTrue;
            }

            // Any name not listed above passes.
            return true;
        }

        /// <summary>
        /// Rejects a null interpreter context, then ignores it and uses the plain check.
        /// </summary>
        public override bool Check(AILayer_Defcon.DefConContext context, Cyrotor.Unity.Simulation.Advanced.InterpreterContext interpreterContext)
        {
            if (interpreterContext == null)
            {
                throw new ArgumentNullException("interpreterContext");
            }

            return this.Check(context);
        }

        /// <summary>
        /// Describes a single limit; LimitMax wins when both limits are set, and the text ends with
        /// a newline.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            if (this.LimitMax != float.MaxValue)
            {
                result += this.XmlSerializableName + " <= " + this.LimitMax + "\n";
            }
            else if (this.LimitMin != float.MinValue)
            {
                result += this.XmlSerializableName + " > " + this.LimitMin + "\n";
            }
            else
            {
                result += this.XmlSerializableName + " is " + this.IsTrue.ToString() + "\n";
            }

            return result;
        }

        #endregion Methods
    }

    #endregion SimpleCondition

#endregion AIMinorEmpireDefConDefinition
