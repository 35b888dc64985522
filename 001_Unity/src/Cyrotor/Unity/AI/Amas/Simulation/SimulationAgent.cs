using Cyrotor.Unity.Simulation;

namespace Cyrotor.Unity.AI.Amas.Simulation
{
    /// <summary>
    /// Agent bound to the simulation object of its context (a simulation object, or the object of
    /// a wrapper such as a city); with a property named by its definition, its initial value is
    /// that property, kept in its range.
    /// </summary>
    public class SimulationAgent : Agent
    {
        protected SimulationObject contextSimulationObject;

        public SimulationAgent()
        {
        }

        public override void Initialize(AgentDefinition agentDefinition, AgentGroup parentGroup)
        {
            base.Initialize(agentDefinition, parentGroup);
            object contextObject = this.ContextObject;
            SimulationObjectWrapper wrapper = contextObject as SimulationObjectWrapper;
            this.contextSimulationObject = (wrapper != null) ? wrapper.SimulationObject : (contextObject as SimulationObject);
        }

        public override void Release()
        {
            this.contextSimulationObject = null;
            base.Release();
        }

        protected SimulationAgentDefinition SimulationAgentDefinition
        {
            get
            {
                return this.definition as SimulationAgentDefinition;
            }
        }

        /// <summary>
        /// The value of the named property of the context's simulation object; false without either.
        /// </summary>
        protected bool TryGetPropertyValue(string propertyName, out float value)
        {
            value = 0f;
            if (string.IsNullOrEmpty(propertyName) || this.contextSimulationObject == null)
            {
                return false;
            }

            value = this.contextSimulationObject.GetPropertyValue(propertyName);
            return true;
        }

        protected override void ComputeInitValue()
        {
            base.ComputeInitValue();
            float value;
            SimulationAgentDefinition simulationDefinition = this.SimulationAgentDefinition;
            if (simulationDefinition != null && this.TryGetPropertyValue(simulationDefinition.PropertyName, out value))
            {
                this.ValueInit = System.Math.Min(System.Math.Max(value, this.ValueMin), this.ValueMax);
            }
        }
    }
}
