/*
 * Collects diagnostics for evaluating one element: per-output results keyed by output name, plus
 * the global and final interest. Each Register or Retrieve method finds the OutputResult with the
 * matching Name and creates and appends one on first use, so no setup call is needed. The two
 * Retrieve methods open named debug scopes that RegisterInterest closes, so they must run before
 * it for the same output.
 */
namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Unity.AI;
    using Cyrotor.Unity.AI.Decision;

    public class ElementEvaluationData<TElement, TContext>
    {
        public TElement Element;

        public float GlobalInterest;

        public float FinalInterest;

        public bool FoldoutState;

        public List<OutputResult<TContext>> OutputResults = new List<OutputResult<TContext>>();

        /// <summary>
        /// This context is separate from the per-output ones and starts with the open $root scope
        /// created by the Context constructor.
        /// </summary>
        public AIHeuristicAnalyser.Context FinalInterestDebugContext = new AIHeuristicAnalyser.Context();

        public ElementEvaluationData(TElement element)
        {
            Cyrotor.Diagnostics.Assert(element != null);
            this.Element = element;
        }

        public void RegisterOutputScore(IAIParameter<TContext> aiParameter, float rawValue)
        {
            // A linear search by name; because these methods create an entry only when none
            // matches, they keep at most one result per name.
            OutputResult<TContext> outputResult = this.OutputResults.Find((OutputResult<TContext> match) => match.Name == aiParameter.Name);

            if (outputResult == null)
            {
                outputResult = new OutputResult<TContext>(aiParameter.Name);
                this.OutputResults.Add(outputResult);
            }

            outputResult.RegisterOutputScore(aiParameter, rawValue);
        }

        public void RegisterOutputScoreFromConversion(IAIParameter<TContext> aiParameter, float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float convertedOutputRawValue)
        {
            // The result is filed under the converter's output parameter name, not the source
            // parameter's name, so a converted value lands in the output it feeds.
            OutputResult<TContext> outputResult = this.OutputResults.Find((OutputResult<TContext> match) => match.Name == aiParameterConverter.OutputAIParameterName);

            if (outputResult == null)
            {
                outputResult = new OutputResult<TContext>(aiParameterConverter.OutputAIParameterName);
                this.OutputResults.Add(outputResult);
            }

            outputResult.RegisterOutputScoreFromConversion(aiParameter, rawValue, aiParameterConverter, convertedOutputRawValue);
        }

        public AIHeuristicAnalyser.Context RetrieveUtilityDebugContext(StaticString outputName, float rawValue)
        {
            OutputResult<TContext> outputResult = this.OutputResults.Find((OutputResult<TContext> match) => match.Name == outputName);

            if (outputResult == null)
            {
                outputResult = new OutputResult<TContext>(outputName);
                this.OutputResults.Add(outputResult);
            }

            // Opens a "Utility function" scope starting at rawValue; RegisterInterest closes it by
            // this exact name, so the two strings must match.
            outputResult.UtilityDebugContext.BeginScope("Utility function", rawValue, AIHeuristicAnalyser.Scope.ScopeOperation.None);
            return outputResult.UtilityDebugContext;
        }

        public void RegisterInterest(StaticString outputName, float utilityValue, float contextWeight, float interestValue)
        {
            OutputResult<TContext> outputResult = this.OutputResults.Find((OutputResult<TContext> match) => match.Name == outputName);

            if (outputResult == null)
            {
                outputResult = new OutputResult<TContext>(outputName);
                this.OutputResults.Add(outputResult);
            }

            outputResult.UtilityDebugContext.EndScope("Utility function", utilityValue);
            // Both EndScope calls run even if the matching Retrieve never happened; then the
            // current scope's name differs, and EndScope logs an error and returns without
            // throwing.
            outputResult.ContextDebugContext.EndScope("Context function", contextWeight);
            outputResult.RegisterInterest(utilityValue, contextWeight, interestValue);
        }

        public void RegisterFinalInterest(float globalInterestValue, float finalInterestValue)
        {
            this.GlobalInterest = globalInterestValue;
            this.FinalInterest = finalInterestValue;
        }

        public AIHeuristicAnalyser.Context RetrieveContextWeightDebugContext(StaticString outputName)
        {
            OutputResult<TContext> outputResult = this.OutputResults.Find((OutputResult<TContext> match) => match.Name == outputName);

            if (outputResult == null)
            {
                outputResult = new OutputResult<TContext>(outputName);
                this.OutputResults.Add(outputResult);
            }

            // The scope opens at a fixed 1 rather than a passed score, so a weight later closed at
            // 0.8 shows as "Context function: 1.00 -> 0.80".
            outputResult.ContextDebugContext.BeginScope("Context function", 1f, AIHeuristicAnalyser.Scope.ScopeOperation.None);
            return outputResult.ContextDebugContext;
        }
    }
}
