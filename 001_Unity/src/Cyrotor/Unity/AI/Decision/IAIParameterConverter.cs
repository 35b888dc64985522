namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Turns the value of an AI parameter (registered in the context as "Input") into a value of
    /// another AI parameter, the output one.
    /// </summary>
    public interface IAIParameterConverter<TContext>
    {
        StaticString OutputAIParameterName { get; }

        float GetValue(TContext context);
    }
}
