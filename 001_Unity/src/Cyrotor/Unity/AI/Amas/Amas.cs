namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// An adaptive multi-agent system: the root group of a tree of agent groups, run in cycles.
    /// At each cycle every enabled agent computes its value and its own criticity, then sends the
    /// highest criticity it knows to the agents it depends on, then keeps the highest of its own
    /// criticity and of those it received: criticities spread, one step a cycle, toward the agents
    /// whose values the others are built on.
    /// </summary>
    public class Amas : AgentGroup
    {
        public Amas(AmasDefinition definition, object contextObject) : base(definition, contextObject, null)
        {
        }

        public AmasDefinition AmasDefinition
        {
            get
            {
                return (AmasDefinition)this.Definition;
            }
        }

        /// <summary>
        /// Runs the given number of cycles; a negative number runs the definition's number.
        /// </summary>
        public void Run(int numberOfCycles)
        {
            if (numberOfCycles < 0)
            {
                numberOfCycles = this.AmasDefinition.NumberOfCycles;
            }

            for (int cycle = 0; cycle < numberOfCycles; cycle++)
            {
                this.ForEachAgent(agent =>
                {
                    if (agent.Enable)
                    {
                        agent.Act();
                    }
                });
                this.ForEachAgent(agent =>
                {
                    if (agent.Enable)
                    {
                        agent.SendMessages();
                    }
                });
                this.ForEachAgent(agent =>
                {
                    if (agent.Enable)
                    {
                        agent.ProcessMessages();
                    }
                });
            }
        }

        /// <summary>
        /// Checks the adaptive value tracker on which agents rely to find a value from feedback
        /// alone: a tracker starting at 0 in [0, 1] must find a hidden target within a hundred
        /// feedbacks. Logs the outcome and returns whether it was found.
        /// </summary>
        public static bool TestAVT()
        {
            const float target = 0.7317f;
            const float tolerance = 0.001f;
            AdaptiveValueTracker tracker = new AdaptiveValueTracker(0f, 0f, 1f, 0.1f);
            int step = 0;
            for (; step < 100 && System.Math.Abs(tracker.Value - target) > tolerance; step++)
            {
                tracker.Adjust((tracker.Value < target) ? AdaptiveValueTracker.Feedback.Increase : AdaptiveValueTracker.Feedback.Decrease);
            }

            bool found = System.Math.Abs(tracker.Value - target) <= tolerance;
            if (found)
            {
                Diagnostics.Log("AVT test: target {0} found at {1} after {2} feedbacks.", target, tracker.Value, step);
            }
            else
            {
                Diagnostics.LogError("AVT test: target {0} not found after {1} feedbacks (value {2}).", target, step, tracker.Value);
            }

            return found;
        }
    }
}
