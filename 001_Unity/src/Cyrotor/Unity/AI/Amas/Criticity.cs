namespace Cyrotor.Unity.AI.Amas
{
    /// <summary>
    /// How far an agent is from being satisfied, from 0 (satisfied) to 1; NaN while the agent has
    /// not been evaluated. The agent whose state the criticity tells is its source.
    /// </summary>
    public class Criticity
    {
        public Criticity(Agent source, float intensity)
        {
            this.Source = source;
            this.Intensity = intensity;
        }

        public Agent Source { get; private set; }

        public float Intensity { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Intensity, (this.Source != null) ? (string)this.Source.Name : "?");
        }
    }
}
