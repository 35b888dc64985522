namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// What an agent tells an agent it depends on: the most critical state it knows of, its own or
    /// one passed on to it.
    /// </summary>
    public class AgentMessage
    {
        public AgentMessage(Agent sender, Criticity criticity)
        {
            this.Sender = sender;
            this.Criticity = criticity;
        }

        public Agent Sender { get; private set; }

        public Criticity Criticity { get; private set; }
    }
}
