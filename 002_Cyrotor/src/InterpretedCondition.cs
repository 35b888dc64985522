using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System.Xml.Serialization;

#region AIMinorEmpireDefConDefinition

    #region InterpretedCondition

    public class InterpretedCondition : ICondition
    {
        #region Fields

        /// <summary>
        /// Null until the XML text is assigned.
        /// </summary>
        private object[] interpreterTokens;

        private string initialValue = string.Empty;

        #endregion Fields

        #region Constructors and Finalizer

        public InterpretedCondition() : base()
        {
        }

        #endregion Constructors and Finalizer

        #region Properties

        [XmlText]
        public string XmlSerializableInterperterValue
        {
            get
            {
                return this.initialValue;
            }

            set
            {
                this.initialValue = value;
                // Tokenizing happens at load time, so each Check only executes.
                this.interpreterTokens = Interpreter.InfixTransform(value);
            }
        }

        #endregion Properties

        #region Methods

        public override bool Check(AILayer_Defcon.DefConContext context)
        {
            InterpreterContext interpreterContext = new InterpreterContext(null);
            return this.Check(context, interpreterContext);
        }

        public override bool Check(AILayer_Defcon.DefConContext context, InterpreterContext interpreterContext)
        {
            // A condition without text passes, so it cannot block a threat level.
            if (this.interpreterTokens == null)
            {
                Cyrotor.Diagnostics.Log("The interpreter prerequisite has no token. InitialValue={0}.", this.initialValue);
                return true;
            }

            object returnValue = Interpreter.Execute(this.interpreterTokens, interpreterContext);
            // A null result also fails the bool test; both cases return false.
            if (returnValue == null || !(returnValue is bool))
            {
                Cyrotor.Diagnostics.LogWarning("The interpreter prerequisite has return a null value. InitialValue={0}.", this.initialValue);
                return false;
            }

            bool isValid = (bool)returnValue;
            return isValid;
        }

        /// <summary>
        /// Returns the raw expression text.
        /// </summary>
        public override string ToString()
        {
            return this.initialValue;
        }

        #endregion Methods
    }

    #endregion InterpretedCondition

#endregion AIMinorEmpireDefConDefinition
