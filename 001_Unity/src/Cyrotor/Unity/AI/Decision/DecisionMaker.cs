/*
 * Ranks elements for the AI by a weighted sum of their AI parameters, all of which come from the
 * evaluation helper given at construction. EvaluateDecisions runs EvaluateDecision on each element
 * and inserts the passing results into the caller's list by binary search. EvaluateDecision first
 * asks CheckPrerequisites, then fills one running sum per registered output and folds those sums
 * into a score. The output names, the overrides and the context are shared by every evaluation,
 * while rawValues and failureFlags are scratch buffers that each call clears and refills. With no
 * output registered, every passing element scores 0 before the transfer function.
 */
using System;
using System.Collections.Generic;

namespace Cyrotor.Unity.AI.Decision
{
    /// <summary>
    /// Scores elements from their AI parameters and ranks them, best first.
    /// The score of an element is the sum, over the registered outputs, of the raw value of the
    /// output (the values of the element's parameters of that name, plus what converters turn other
    /// parameters into), normalized into the range given by ParameterContextNormalizationDelegate
    /// when there is one, and weighted by ParameterContextModifierDelegate (1 without it).
    /// ScoreTransferFunctionDelegate, when set, maps that sum to the final score.
    /// An element whose prerequisites are not all filled scores float.MinValue.
    /// </summary>
    public class DecisionMaker<TElement, TContext> where TContext : IDecisionMakerContext
    {
        /// <summary>
        /// Source of each element's parameters and prerequisites, and of the converters for each
        /// parameter name; the constructor makes sure it is not null.
        /// </summary>
        private readonly IAIEvaluationHelper<TElement, TContext> evaluationHelper;

        /// <summary>
        /// Names summed into the score, in registration order and without duplicates; only
        /// parameters or converter outputs of these names add anything.
        /// </summary>
        private readonly List<StaticString> outputNames = new List<StaticString>();

        /// <summary>
        /// Running sum per output for the element being evaluated; EvaluateDecision resets it to 0
        /// for every registered output, so a name missing here is ignored.
        /// </summary>
        private readonly Dictionary<StaticString, float> rawValues = new Dictionary<StaticString, float>();

        /// <summary>
        /// Replaces GetValue for every parameter of that name; the override also becomes the
        /// "Input" that the converters of that parameter read.
        /// </summary>
        private readonly Dictionary<StaticString, float> aiParameterOverrides = new Dictionary<StaticString, float>();

        /// <summary>
        /// Scratch list reused by CheckPrerequisites; it is copied to an array before being
        /// returned, so results never share it.
        /// </summary>
        private readonly List<StaticString> failureFlags = new List<StaticString>();

        public DecisionMaker(IAIEvaluationHelper<TElement, TContext> evaluationHelper, TContext context)
        {
            if (evaluationHelper == null)
            {
                throw new ArgumentNullException("evaluationHelper");
            }

            this.evaluationHelper = evaluationHelper;
            // Only the helper is checked; the context is stored as given.
            this.Context = context;
        }

        /// <summary>
        /// A range whose maximum is not above its minimum leaves the output value unnormalized.
        /// </summary>
        public delegate void GetNormalizationRangeDelegate(StaticString aiParameterName, out float minimumValue, out float maximumValue);

        public TContext Context { get; protected set; }

        public Func<TElement, StaticString, float> ParameterContextModifierDelegate { get; set; }

        public GetNormalizationRangeDelegate ParameterContextNormalizationDelegate { get; set; }

        public Func<TElement, float, float> ScoreTransferFunctionDelegate { get; set; }

        public void RegisterOutput(StaticString aiParameterName)
        {
            if (StaticString.IsNullOrEmpty(aiParameterName))
            {
                throw new ArgumentNullException("aiParameterName");
            }

            // Registering a name twice has no effect, so it is not counted twice in the score.
            if (!this.outputNames.Contains(aiParameterName))
            {
                this.outputNames.Add(aiParameterName);
            }
        }

        public void UnregisterAllOutput()
        {
            this.outputNames.Clear();
        }

        /// <summary>
        /// Makes every parameter of that name count as the given value, whatever the element.
        /// </summary>
        public void OverrideAIParameter(StaticString aiParameterName, float value)
        {
            // Setting the same name again replaces the earlier value.
            this.aiParameterOverrides[aiParameterName] = value;
        }

        public void ClearAIParametersOverrides()
        {
            this.aiParameterOverrides.Clear();
        }

        /// <summary>
        /// Adds the results of the elements whose prerequisites are filled to the list, which stays
        /// sorted from the best score to the worst.
        /// </summary>
        public void EvaluateDecisions(IEnumerable<TElement> elements, ref List<DecisionResult> results)
        {
            if (results == null)
            {
                // A null list is created, so the caller gets a list back even when no element
                // passes.
                results = new List<DecisionResult>();
            }

            if (elements == null)
            {
                return;
            }

            foreach (TElement element in elements)
            {
                DecisionResult result = this.EvaluateDecision(element);
                // Elements that failed their prerequisites are left out, so their float.MinValue
                // score never reaches the list.
                if (result.FailureFlags != null)
                {
                    continue;
                }

                // The list is kept in descending order; for scores [5, 3, 1] and a new score 2,
                // BinarySearch returns ~2 and the result goes between 3 and 1.
                int index = results.BinarySearch(result, DecisionResult.InverseComparer);
                // A negative result is the complement of the insertion point; a non-negative one
                // may land on any of several equal scores, which the loop below walks past.
                if (index < 0)
                {
                    index = ~index;
                }
                else
                {
                    // Equal scores keep the order in which the elements came.
                    while (index < results.Count && results[index].Score == result.Score)
                    {
                        index++;
                    }
                }

                results.Insert(index, result);
            }
        }

        public DecisionResult EvaluateDecision(TElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            // A failed element keeps its flags and skips the scoring entirely.
            StaticString[] failures = this.CheckPrerequisites(element);
            if (failures != null)
            {
                return new DecisionResult(element, failures, float.MinValue);
            }

            // Only registered outputs get a slot, which the ContainsKey checks below rely on.
            this.rawValues.Clear();
            for (int index = 0; index < this.outputNames.Count; index++)
            {
                this.rawValues[this.outputNames[index]] = 0f;
            }

            // A null parameter list leaves every output at 0.
            IEnumerable<IAIParameter<TContext>> aiParameters = this.evaluationHelper.GetAIParameters(element);
            if (aiParameters != null)
            {
                foreach (IAIParameter<TContext> aiParameter in aiParameters)
                {
                    if (aiParameter == null)
                    {
                        continue;
                    }

                    float value;
                    if (!this.aiParameterOverrides.TryGetValue(aiParameter.Name, out value))
                    {
                        value = aiParameter.GetValue(this.Context);
                    }

                    // Parameters that are not outputs add nothing themselves, but they can still
                    // count through their converters.
                    if (this.rawValues.ContainsKey(aiParameter.Name))
                    {
                        this.rawValues[aiParameter.Name] += value;
                    }

                    IEnumerable<IAIParameterConverter<TContext>> converters = this.evaluationHelper.GetAIParameterConverters(aiParameter.Name);
                    if (converters == null)
                    {
                        continue;
                    }

                    // The parameter's value, overridden or not, is registered as "Input" just
                    // before its converters read it, under the same name for every parameter.
                    this.Context.Register("Input", value);
                    foreach (IAIParameterConverter<TContext> converter in converters)
                    {
                        // A converter whose output is not registered is skipped.
                        if (converter != null && this.rawValues.ContainsKey(converter.OutputAIParameterName))
                        {
                            this.rawValues[converter.OutputAIParameterName] += converter.GetValue(this.Context);
                        }
                    }
                }
            }

            float score = 0f;
            for (int index = 0; index < this.outputNames.Count; index++)
            {
                StaticString outputName = this.outputNames[index];
                float value = this.rawValues[outputName];
                if (this.ParameterContextNormalizationDelegate != null)
                {
                    float minimumValue;
                    float maximumValue;
                    this.ParameterContextNormalizationDelegate(outputName, out minimumValue, out maximumValue);
                    // Values outside the range are not clamped: with a range of 10 to 30, a value
                    // of 20 gives 0.5 and a value of 40 gives 1.5.
                    if (maximumValue > minimumValue)
                    {
                        value = (value - minimumValue) / (maximumValue - minimumValue);
                    }
                }

                if (this.ParameterContextModifierDelegate != null)
                {
                    // The weight multiplies the already normalized value.
                    value *= this.ParameterContextModifierDelegate(element, outputName);
                }

                score += value;
            }

            if (this.ScoreTransferFunctionDelegate != null)
            {
                // The transfer function sees the whole weighted sum, not the single outputs.
                score = this.ScoreTransferFunctionDelegate(element, score);
            }

            return new DecisionResult(element, null, score);
        }

        private StaticString[] CheckPrerequisites(TElement element)
        {
            IEnumerable<IAIPrerequisite<TContext>> prerequisites = this.evaluationHelper.GetAIPrerequisites(element);
            // Without prerequisites an element always passes.
            if (prerequisites == null)
            {
                return null;
            }

            this.failureFlags.Clear();
            foreach (IAIPrerequisite<TContext> prerequisite in prerequisites)
            {
                // Null prerequisites and passed ones add no flag.
                if (prerequisite == null || prerequisite.Check(this.Context))
                {
                    continue;
                }

                // Each flag is kept once, whichever prerequisites report it; a failed prerequisite
                // without flags adds "Default" instead.
                if (prerequisite.Flags != null && prerequisite.Flags.Length > 0)
                {
                    for (int index = 0; index < prerequisite.Flags.Length; index++)
                    {
                        if (!this.failureFlags.Contains(prerequisite.Flags[index]))
                        {
                            this.failureFlags.Add(prerequisite.Flags[index]);
                        }
                    }
                }
                else if (!this.failureFlags.Contains((StaticString)"Default"))
                {
                    this.failureFlags.Add((StaticString)"Default");
                }
            }

            // Null means every prerequisite passed; the array is a copy of the scratch list.
            return this.failureFlags.Count > 0 ? this.failureFlags.ToArray() : null;
        }
    }
}
