namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Context in which AI parameters, converters and prerequisites are evaluated. Values
    /// registered by name (such as the "Input" value of a converter) can be read back by them.
    /// </summary>
    public interface IDecisionMakerContext
    {
        void Register(string name, object value);
    }
}
