namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// A condition an element must fill to be evaluated; the flags of a failed prerequisite tell why
    /// the element was left out.
    /// </summary>
    public interface IAIPrerequisite<TContext>
    {
        StaticString[] Flags { get; }

        bool Check(TContext context);
    }
}
