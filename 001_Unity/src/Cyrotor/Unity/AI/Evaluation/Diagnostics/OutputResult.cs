/*
 * Records how one element's score was built for one named output. Each parameter's contribution,
 * whether direct or through a converter, is added to the raw total and kept in the detail list.
 * The utility, context weight and resulting interest are stored afterwards. Nothing resets
 * RawValue or Details, so reusing an instance adds onto the earlier totals.
 */
#define ENABLE_DIAGNOSTICS
#define UNITY_EDITOR
using Cyrotor.Unity.AI.Decision;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    public class OutputResult<TContext>
    {
        public readonly StaticString Name;

        public float RawValue;

        public float UtilityValue;

        public float ContextWeight;

        public float InterestValue;

        public List<IOutputResult<TContext>> Details = new List<IOutputResult<TContext>>();

        public AIHeuristicAnalyser.Context UtilityDebugContext = new AIHeuristicAnalyser.Context();

        public AIHeuristicAnalyser.Context ContextDebugContext = new AIHeuristicAnalyser.Context();

        public OutputResult(StaticString name)
        {
            this.Name = name;
        }

        public void RegisterOutputScore(IAIParameter<TContext> aiParameter, float rawValue)
        {
            // Adds rather than assigns, since several parameters can feed the same output; calls
            // with 1.5 and 2 leave RawValue at 3.5.
            this.RawValue += rawValue;
            this.Details.Add(new DirectResult<TContext>(aiParameter, rawValue));
        }

        public void RegisterOutputScoreFromConversion(IAIParameter<TContext> aiParameter, float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float convertedOutputRawValue)
        {
            // Only the converted value counts toward the total; the unconverted value is kept
            // solely in the detail entry.
            this.RawValue += convertedOutputRawValue;
            this.Details.Add(new ConversionResult<TContext>(aiParameter, aiParameterConverter, rawValue, convertedOutputRawValue));
        }

        public void RegisterInterest(float utilityValue, float contextWeight, float interestValue)
        {
            // Overwrites rather than accumulates, so the last call wins.
            this.UtilityValue = utilityValue;
            this.ContextWeight = contextWeight;
            this.InterestValue = interestValue;
        }
    }
}
