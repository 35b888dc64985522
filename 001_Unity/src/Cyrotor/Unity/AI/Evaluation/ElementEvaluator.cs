#define ENABLE_DIAGNOSTICS
#define UNITY_EDITOR
using Cyrotor.Extensions;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Evaluation.Diagnostics;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace Cyrotor.Unity.AI.Evaluation
{
    public class ElementEvaluator<TElement, TContext> where TContext : IDecisionMakerContext
    {
        private readonly IAIEvaluationHelper<TElement, TContext> aiEvaluationHelper;

        private List<OutputInfo> outputInfos = new List<OutputInfo>();

        private List<StaticString> failuresCache = new List<StaticString>();

        public ElementEvaluator(IAIEvaluationHelper<TElement, TContext> aiEvaluationHelper, TContext context)
        {
            this.aiEvaluationHelper = aiEvaluationHelper;
            this.Context = context;
        }

        public delegate float UtilityFunc(TElement aiEvaluableElement, TContext context, float parameterValue, AIHeuristicAnalyser.Context debugContext);

        public delegate void BeginEvaluationFunc(TElement aiEvaluableElement, TContext context);

        public delegate float ContextWeightFunc(TElement aiEvaluableElement, TContext context, StaticString outputName, AIHeuristicAnalyser.Context debugContext);

        public delegate float InterestFunc(TElement aiEvaluableElement, TContext context, float globalInterestValue, AIHeuristicAnalyser.Context debugContext);

        public delegate bool OutputActivationPrerequisiteFunc(TElement aiEvaluableElement, StaticString outputName);

        private static readonly UtilityFunc DefaultUtilityDelegate = (aiEvaluableElement, context, value, debugContext) =>
        {
            return value;
        };

#if HEURISTIC_DEBUG
        private void Diagnostic_BeginEvaluation(EvaluationData<TElement, TContext> evaluationData)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_BeginEvaluation(EvaluationData<TElement, TContext> evaluationData)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.BeginEvaluation(this.outputInfos);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RegisterOutputScore(EvaluationData<TElement, TContext> evaluationData, TElement element, IAIParameter<TContext> aiParameter, float outputRawValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RegisterOutputScore(EvaluationData<TElement, TContext> evaluationData, TElement element, IAIParameter<TContext> aiParameter, float outputRawValue)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.RegisterOutputScore(element, aiParameter, outputRawValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RegisterOutputScoreFromConversion(EvaluationData<TElement, TContext> evaluationData, TElement element, IAIParameter<TContext> aiParameter, float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float convertedOutputRawValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RegisterOutputScoreFromConversion(EvaluationData<TElement, TContext> evaluationData, TElement element, IAIParameter<TContext> aiParameter, float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float convertedOutputRawValue)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.RegisterOutputScoreFromConversion(element, aiParameter, rawValue, aiParameterConverter, convertedOutputRawValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RetrieveUtilityDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, ref AIHeuristicAnalyser.Context debugContext, float rawValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RetrieveUtilityDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, ref AIHeuristicAnalyser.Context debugContext, float rawValue)
#endif
        {
            if (evaluationData != null)
            {
                debugContext = evaluationData.RetrieveUtilityDebugContext(element, outputName, rawValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RegisterInterest(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, float utilityValue, float contextWeight, float interestValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RegisterInterest(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, float utilityValue, float contextWeight, float interestValue)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.RegisterInterest(element, outputName, utilityValue, contextWeight, interestValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RetrieveContextWeightDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, ref AIHeuristicAnalyser.Context debugContext)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RetrieveContextWeightDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, StaticString outputName, ref AIHeuristicAnalyser.Context debugContext)
#endif
        {
            if (evaluationData != null)
            {
                debugContext = evaluationData.RetrieveContextWeightDebugContext(element, outputName);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RetrieveFinalInterestDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, ref AIHeuristicAnalyser.Context debugContext, float globalInterestValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RetrieveFinalInterestDebugContext(EvaluationData<TElement, TContext> evaluationData, TElement element, ref AIHeuristicAnalyser.Context debugContext, float globalInterestValue)
#endif
        {
            if (evaluationData != null)
            {
                debugContext = evaluationData.RetrieveFinalInterestDebugContext(element, globalInterestValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_RegisterFinalInterest(EvaluationData<TElement, TContext> evaluationData, TElement element, float globalInterestValue, float finalInterestValue)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_RegisterFinalInterest(EvaluationData<TElement, TContext> evaluationData, TElement element, float globalInterestValue, float finalInterestValue)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.RegisterFinalInterest(element, globalInterestValue, finalInterestValue);
            }
        }

#if HEURISTIC_DEBUG
        private void Diagnostic_EndEvaluation(EvaluationData<TElement, TContext> evaluationData)
#else
        [System.Diagnostics.Conditional("HEURISTIC_DEBUG")]
        private void Diagnostic_EndEvaluation(EvaluationData<TElement, TContext> evaluationData)
#endif
        {
            if (evaluationData != null)
            {
                evaluationData.EndEvaluation();
            }
        }

        public TContext Context { get; set; }

        public OutputActivationPrerequisiteFunc IsOutputValidDelegate { get; set; }

        public BeginEvaluationFunc BeginEvaluationDelegate { get; set; }

        public ContextWeightFunc ContextWeightDelegate { get; set; }

        public InterestFunc FinalInterestDelegate { get; set; }

        public IEnumerable<StaticString> OutputAIParameters
        {
            get
            {
                for (int i = 0; i < this.outputInfos.Count; i++)
                {
                    yield return this.outputInfos[i].OutputAIParameterName;
                }
            }
        }

        public void RegisterOutputs(Type utilityFuctionsClassType, params StaticString[] aiParameterOutputNames)
        {
            if (aiParameterOutputNames == null)
            {
                return;
            }

            this.DeactivateAllOutputs();

            bool shouldUpdateUtilityFunctions = false;
            for (int i = 0; i < aiParameterOutputNames.Length; i++)
            {
                StaticString key = aiParameterOutputNames[i];
                shouldUpdateUtilityFunctions |= this.RegisterOutput(key);
            }

            if (shouldUpdateUtilityFunctions)
            {
                this.UpdateUtilityFunctions(utilityFuctionsClassType);
            }
        }

        public void RegisterOutputs(Type utilityFuctionsClassType, params string[] aiParameterOutputNames)
        {
            if (aiParameterOutputNames == null)
            {
                return;
            }

            this.DeactivateAllOutputs();

            bool shouldUpdateUtilityFunctions = false;
            for (int i = 0; i < aiParameterOutputNames.Length; i++)
            {
                StaticString key = (StaticString)aiParameterOutputNames[i];
                shouldUpdateUtilityFunctions |= this.RegisterOutput(key);
            }

            if (shouldUpdateUtilityFunctions)
            {
                this.UpdateUtilityFunctions(utilityFuctionsClassType);
            }
        }

        public void Evaluate(IEnumerable<TElement> elements, ref List<DecisionResult> result, EvaluationData<TElement, TContext> evaluationData = null)
        {
            result.Clear();

            if (elements != null)
            {
                foreach (TElement element in elements)
                {
                    StaticString[] prerequisiteFailures = this.CheckAIElementPrerequisites(element);
                    if (prerequisiteFailures != null)
                    {
                        continue;
                    }

                    float finalInterest = this.ComputeFinalInterest(element, evaluationData);

                    DecisionResult decisionResult = new DecisionResult(element, null, finalInterest);

                    int index = result.BinarySearch(decisionResult, DecisionResult.InverseComparer);
                    index = ((index >= 0) ? index : ~index);

                    result.Insert(index, decisionResult);
                }
            }
        }

        public DecisionResult Evaluate(TElement element, EvaluationData<TElement, TContext> evaluationData = null)
        {
            float finalInterest = this.ComputeFinalInterest(element, evaluationData);
            return new DecisionResult(element, null, finalInterest);
        }

        private StaticString[] CheckAIElementPrerequisites(TElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            Cyrotor.Diagnostics.Assert(this.aiEvaluationHelper != null);

            IEnumerable<IAIPrerequisite<TContext>> aiPrerequisites = this.aiEvaluationHelper.GetAIPrerequisites(element);

            // If the element has no prerequisites, it is always valid.
            if (aiPrerequisites == null)
            {
                return null;
            }

            this.failuresCache.Clear();
            foreach (IAIPrerequisite<TContext> aiPrerequisite in aiPrerequisites)
            {
                Cyrotor.Diagnostics.Assert(aiPrerequisite != null);
                bool isFilled = aiPrerequisite.Check(this.Context);
                if (isFilled)
                {
                    continue;
                }

                if (aiPrerequisite.Flags != null)
                {
                    for (int i = 0; i < aiPrerequisite.Flags.Length; i++)
                    {
                        this.failuresCache.AddOnce(aiPrerequisite.Flags[i]);
                    }
                }
                else
                {
                    this.failuresCache.AddOnce((StaticString)"Default");
                }
            }

            return this.failuresCache != null && this.failuresCache.Count > 0 ? this.failuresCache.ToArray() : null;
        }

        private void DeactivateAllOutputs()
        {
            for (int i = 0; i < this.outputInfos.Count; i++)
            {
                this.outputInfos[i].IsActive = false;
            }
        }

        private bool RegisterOutput(StaticString aiParameterOutputName)
        {
            if (StaticString.IsNullOrEmpty(aiParameterOutputName))
            {
                throw new ArgumentNullException((string)aiParameterOutputName);
            }
            Cyrotor.Diagnostics.Assert(this.outputInfos != null);

            OutputInfo outputInfo = this.outputInfos.Find((OutputInfo match) => match.OutputAIParameterName == aiParameterOutputName);
            if (outputInfo != null)
            {
                outputInfo.IsActive = true;
                return false;
            }
            else
            {
                this.outputInfos.Add(new OutputInfo(aiParameterOutputName));
                return true;
            }
        }

        private float ComputeFinalInterest(TElement element, EvaluationData<TElement, TContext> evaluationData)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            Cyrotor.Diagnostics.Assert(this.outputInfos != null);

            // Initialize all raw values.
            for (int i = 0; i < this.outputInfos.Count; i++)
            {
                this.outputInfos[i].RawValue = 0f;
            }

            if (this.BeginEvaluationDelegate != null)
            {
                this.BeginEvaluationDelegate(element, this.Context);
            }

            this.Diagnostic_BeginEvaluation(evaluationData);

            // Browse through AI element's parameter for further evaluation.
            foreach (IAIParameter<TContext> aiParameter in this.GetAIParameters(element))
            {
                if (aiParameter == null)
                {
                    Cyrotor.Diagnostics.LogError("AIParameter of element {0} is null", element.ToString());
                    continue;
                }

                Cyrotor.Diagnostics.Assert(this.Context != null);
                float aiParameterValue = aiParameter.GetValue(this.Context);

                // Registers the parameter as an input
                this.Context.Register("Input", aiParameterValue);

                Cyrotor.Diagnostics.Assert(this.outputInfos != null);
                OutputInfo outputInfo = this.outputInfos.Find((OutputInfo match) => match.IsActive && match.OutputAIParameterName == aiParameter.Name);
                if (outputInfo != null)
                {
                    if (this.IsOutputValidDelegate == null || this.IsOutputValidDelegate(element, outputInfo.OutputAIParameterName))
                    {
                        outputInfo.RawValue += aiParameterValue;
                    }
                }

                // Process its converters. (If any)
                IEnumerable<IAIParameterConverter<TContext>> aiParameterConverters = this.aiEvaluationHelper.GetAIParameterConverters(aiParameter.Name);
                if (aiParameterConverters == null)
                {
                    continue;
                }

                foreach (IAIParameterConverter<TContext> aiParameterConverter in aiParameterConverters)
                {
                    Cyrotor.Diagnostics.Assert(aiParameterConverter != null);

                    OutputInfo convertedOutputInfo = this.outputInfos.Find((OutputInfo match) => match.IsActive && match.OutputAIParameterName == aiParameterConverter.OutputAIParameterName);
                    if (convertedOutputInfo == null)
                    {
                        continue;
                    }

                    if (this.IsOutputValidDelegate != null && !this.IsOutputValidDelegate(element, convertedOutputInfo.OutputAIParameterName))
                    {
                        continue;
                    }

                    float convertedOutputRawValue = aiParameterConverter.GetValue(this.Context);
                    convertedOutputInfo.RawValue += convertedOutputRawValue;
                }
            }

            // Evaluate the interests by processing the utility function with the raw value.
            // Interest = fUtility(RawValue)
            float finalInterest = 0f;

            for (int j = 0; j < this.outputInfos.Count; j++)
            {
                OutputInfo outputInfo = this.outputInfos[j];

                if (!outputInfo.IsActive)
                {
                    continue;
                }

                AIHeuristicAnalyser.Context utilityDebugContext = null;
                float utilityValue = outputInfo.UtilityFunctionDelegate(element, this.Context, outputInfo.RawValue, utilityDebugContext);

                // Compute the context weight for this interest.
                float contextWeight = this.GetContextWeight(element, evaluationData, outputInfo.OutputAIParameterName);
                float interestValue = utilityValue * contextWeight;
                finalInterest += interestValue;
            }

            // Compute the final interest.
            float globalInterestValue = finalInterest;
            AIHeuristicAnalyser.Context contextFinalInterestDebugContext = null;
            if (this.FinalInterestDelegate != null)
            {
                globalInterestValue = this.FinalInterestDelegate(element, this.Context, globalInterestValue, contextFinalInterestDebugContext);
            }

            return globalInterestValue;
        }

        private float GetContextWeight(TElement element, EvaluationData<TElement, TContext> evaluationData, StaticString outputAIParameterName)
        {
            AIHeuristicAnalyser.Context debugContext = null;
            return this.ContextWeightDelegate != null ? this.ContextWeightDelegate(element, this.Context, outputAIParameterName, debugContext) : 1f;
        }

        private IEnumerable<IAIParameter<TContext>> GetAIParameters(TElement element)
        {
            foreach (IAIParameter<TContext> aiParameter in this.aiEvaluationHelper.GetAIParameters(element))
            {
                yield return aiParameter;
            }
        }

        private void UpdateUtilityFunctions(Type utilityFuctionsClassType)
        {
            Cyrotor.Diagnostics.Assert(this.outputInfos != null);

            // Reset the utility functions.
            for (int i = 0; i < this.outputInfos.Count; i++)
            {
                this.outputInfos[i].UtilityFunctionDelegate = null;
            }

            // Look for static methods supposed to be utility functions and register them.
            MethodInfo[] methods = utilityFuctionsClassType.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo method in methods)
            {
                Cyrotor.Diagnostics.Assert(method != null);

                Attribute[] attributes = Attribute.GetCustomAttributes(method, typeof(UtilityFunctionAttribute));
                if (attributes.Length == 0)
                {
                    continue;
                }

                UtilityFunc utilityFuc = null;
                try
                {
                    utilityFuc = Delegate.CreateDelegate(typeof(UtilityFunc), method) as UtilityFunc;
                }
                catch
                {
                    utilityFuc = null;
                }

                if (utilityFuc == null)
                {
                    Cyrotor.Diagnostics.LogError("'{0}' method has wrong signature to be an utility function.", method.Name);
                    continue;
                }

                for (int i = 0; i < attributes.Length; i++)
                {
                    UtilityFunctionAttribute utilityFunctionAttribute = attributes[i] as UtilityFunctionAttribute;
                    Cyrotor.Diagnostics.Assert(utilityFunctionAttribute != null);
                    Cyrotor.Diagnostics.Assert(!StaticString.IsNullOrEmpty((StaticString)utilityFunctionAttribute.AIParameterName));

                    OutputInfo outputInfo = null;
                    for (int j = 0; j < this.outputInfos.Count; j++)
                    {
                        if (this.outputInfos[j].OutputAIParameterName == (StaticString)utilityFunctionAttribute.AIParameterName)
                        {
                            outputInfo = this.outputInfos[j];
                            break;
                        }
                    }
                    if (outputInfo == null)
                    {
                        continue;
                    }

                    if (outputInfo.UtilityFunctionDelegate != null)
                    {
                        Cyrotor.Diagnostics.LogWarning("Can't use utility function '{2}' because an utility function already exist ({1}) for AI parameter {0}.", utilityFunctionAttribute.AIParameterName, (outputInfo.UtilityFunctionDelegate).Method.Name, method.Name);
                    }
                    else
                    {
                        outputInfo.UtilityFunctionDelegate = utilityFuc;
                    }
                }
            }

            // Set the default function on yet unregtistered AI parameters.
            for (int k = 0; k < this.outputInfos.Count; k++)
            {
                OutputInfo outputInfo = this.outputInfos[k];
                if (outputInfo.UtilityFunctionDelegate == null)
                {
                    Cyrotor.Diagnostics.LogWarning("Default utility function has been used for AI parameter {0}.", outputInfo.OutputAIParameterName);
                    outputInfo.UtilityFunctionDelegate = ElementEvaluator<TElement, TContext>.DefaultUtilityDelegate;
                }
            }
        }

        public class OutputInfo
        {
            public readonly StaticString OutputAIParameterName;

            public UtilityFunc UtilityFunctionDelegate;

            public float RawValue;

            public bool IsActive;

            public OutputInfo(StaticString outputAIParameterName)
            {
                this.OutputAIParameterName = outputAIParameterName;
                this.IsActive = true;
            }
        }
    }
}
