/*
 * Records an output value taken directly from a parameter, with no converter in between; Infos
 * yields one line naming that parameter.
 */
namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.AI.Decision;

    public struct DirectResult<TContext> : IOutputResult<TContext>
    {
        public DirectResult(IAIParameter<TContext> aiParameter, float rawValue)
        {
            this.AIParameter = aiParameter;
            // The raw value is stored unchanged as the output.
            this.OutputValue = rawValue;
        }

        public IAIParameter<TContext> AIParameter { get; private set; }
        
        public float OutputValue { get; private set; }

        public IEnumerable<string> Infos
        {
            get
            {
                yield return string.Format("from {0}", this.AIParameter);
            }
        }
    }
}
