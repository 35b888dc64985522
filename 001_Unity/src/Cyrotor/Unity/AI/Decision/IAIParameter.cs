namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// A named value an element brings to the AI; the outputs of a decision maker or an element
    /// evaluator sum the parameters of their name.
    /// </summary>
    public interface IAIParameter<TContext>
    {
        StaticString Name { get; }

        float GetValue(TContext context);
    }
}
