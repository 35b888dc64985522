namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// Simulation agent whose value is its property brought into [0, 1] between MinimumValue and
    /// MaximumValue (0 and the property itself unless the definition names bounding properties).
    /// UnnormalizedValue turns its current value back into the property's scale.
    /// </summary>
    public class SimulationNormalizedAgent : SimulationAgent
    {
        public SimulationNormalizedAgent()
        {
        }

        public float MinimumValue { get; protected set; }

        public float MaximumValue { get; protected set; }

        public float UnnormalizedValue
        {
            get
            {
                return this.MinimumValue + this.Value * (this.MaximumValue - this.MinimumValue);
            }
        }

        /// <summary>
        /// Starts the agent over; one whose range (MaximumValue - MinimumValue, as its initial value
        /// set it) is not positive can't bring a value into it (an empire without a city, for the
        /// agents that sum its cities'), so it is disabled until a reset finds a range.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (!(this.MaximumValue - this.MinimumValue > 0f))
            {
                this.Enable = false;
            }
        }

        protected override void ComputeInitValue()
        {
            // The simulation agent's value is the raw property, replaced here by its normalized form.
            base.ComputeInitValue();
            SimulationAgentDefinition simulationDefinition = this.SimulationAgentDefinition;
            float propertyValue;
            if (simulationDefinition == null || !this.TryGetPropertyValue(simulationDefinition.PropertyName, out propertyValue))
            {
                return;
            }

            float minimum;
            float maximum;
            if (!this.TryGetPropertyValue(simulationDefinition.MinimumPropertyName, out minimum))
            {
                minimum = 0f;
            }

            if (!this.TryGetPropertyValue(simulationDefinition.MaximumPropertyName, out maximum))
            {
                maximum = propertyValue;
            }

            this.MinimumValue = minimum;
            this.MaximumValue = maximum;
            float range = maximum - minimum;
            float normalized = (range > 0f) ? (propertyValue - minimum) / range : 0f;
            this.ValueInit = System.Math.Min(System.Math.Max(normalized, this.ValueMin), this.ValueMax);
        }
    }
}
