using System.Collections.Generic;
using Cyrotor.Unity.AI.Decision;

namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    /// <summary>
    /// One contribution to an output of an evaluated element, with the lines that explain it in the
    /// debugger.
    /// </summary>
    public interface IOutputResult<TContext>
    {
        IAIParameter<TContext> AIParameter { get; }

        float OutputValue { get; }

        IEnumerable<string> Infos { get; }
    }
}
