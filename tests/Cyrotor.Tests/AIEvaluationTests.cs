/*
 * Tests the AI's element evaluation and decision making with a stub helper that gives each string
 * element one parameter value and can refuse an element through a prerequisite that fails.
 * ElementEvaluator and DecisionMaker both read parameters and prerequisites from the helper, score
 * each element through the registered outputs and return results sorted by descending score. The
 * third test adds normalization, a context modifier, a score transfer and a parameter override to
 * the same scoring and checks each against a traced number.
 */
using System.Collections.Generic;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.AI.Evaluation;
using Cyrotor.Unity.Simulation.Advanced;
using Xunit;

namespace Cyrotor.Tests
{
	/// <summary>
	/// Element evaluation and decision making of the AI, on the game's constant AI parameters.
	/// </summary>
	public class AIEvaluationTests
	{
		/// <summary>
		/// Every element passed to an evaluator needs a key in Output1, since GetAIParameters
		/// indexes it directly and would throw on a missing one.
		/// </summary>
		private class ParameterHelper : IAIEvaluationHelper<string, InterpreterContext>
		{
			public Dictionary<string, float> Output1 = new Dictionary<string, float>();
			public HashSet<string> Refused = new HashSet<string>();

			public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(string element)
			{
				yield return new AIParameterDefinition { Name = "Output1", Value = this.Output1[element] };
				// No output is registered under this name, and the expected scores below, such as
				// 8 for "b", show it adds nothing.
				yield return new AIParameterDefinition { Name = "Unregistered", Value = 100f };
			}

			public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(string element)
			{
				if (this.Refused.Contains(element))
				{
					// An element in Refused gets one prerequisite whose Check returns false; any
					// other element gets none.
					yield return new RefusedPrerequisite();
				}
			}

			public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
			{
				// No converters are yielded, so parameter values reach the scoring as the helper
				// sets them.
				yield break;
			}
		}

		private class RefusedPrerequisite : IAIPrerequisite<InterpreterContext>
		{
			public StaticString[] Flags
			{
				get { return new StaticString[] { "NotAllowed" }; }
			}

			public bool Check(InterpreterContext context)
			{
				return false;
			}
		}

		[Fact]
		public void ElementEvaluatorScoresTwoElementsAndRanksThem()
		{
			ParameterHelper helper = new ParameterHelper();
			helper.Output1["low"] = 4f;
			helper.Output1["high"] = 5f;
			ElementEvaluator<string, InterpreterContext> evaluator = new ElementEvaluator<string, InterpreterContext>(helper, new InterpreterContext(null));
			evaluator.RegisterOutputs(typeof(ElementEvaluatorUnitTest), "Output1", "Output2");

			List<DecisionResult> results = new List<DecisionResult>();
			// Expected: "high" scores 5 - 2 = 3 and ranks above "low" at 4 - 2 = 2.
			evaluator.Evaluate(new[] { "low", "high" }, ref results);

			// Output1's utility function subtracts 2, Output2's gives 0.
			Assert.Equal(new object[] { "high", "low" }, results.ConvertAll(result => result.Element));
			Assert.Equal(3f, results[0].Score);
			Assert.Equal(2f, results[1].Score);
		}

		[Fact]
		public void DecisionMakerPicksTheBestOfItsCandidates()
		{
			ParameterHelper helper = new ParameterHelper();
			helper.Output1["a"] = 2f;
			helper.Output1["b"] = 8f;
			helper.Output1["c"] = 5f;
			helper.Output1["refused"] = 50f;
			helper.Refused.Add("refused");
			DecisionMaker<string, InterpreterContext> decisionMaker = new DecisionMaker<string, InterpreterContext>(helper, new InterpreterContext(null));
			decisionMaker.RegisterOutput("Output1");

			List<DecisionResult> results = new List<DecisionResult>();
			// "refused" holds the largest value, 50, yet is left out of the ranked results because
			// its prerequisite fails.
			decisionMaker.EvaluateDecisions(new[] { "a", "b", "refused", "c" }, ref results);
			Assert.Equal(new object[] { "b", "c", "a" }, results.ConvertAll(result => result.Element));
			Assert.Equal(8f, results[0].Score);

			// A refused element scores float.MinValue with the flags of its prerequisites.
			DecisionResult refused = decisionMaker.EvaluateDecision("refused");
			Assert.Equal(float.MinValue, refused.Score);
			Assert.Equal(new StaticString[] { "NotAllowed" }, refused.FailureFlags);
		}

		[Fact]
		public void DecisionMakerNormalizesWeightsAndTransfersScores()
		{
			ParameterHelper helper = new ParameterHelper();
			helper.Output1["a"] = 6f;
			DecisionMaker<string, InterpreterContext> decisionMaker = new DecisionMaker<string, InterpreterContext>(helper, new InterpreterContext(null));
			decisionMaker.RegisterOutput("Output1");
			decisionMaker.ParameterContextNormalizationDelegate = (StaticString name, out float minimum, out float maximum) => { minimum = 2f; maximum = 10f; };
			decisionMaker.ParameterContextModifierDelegate = (element, name) => 2f;
			// The expected 1 is (6 - 2) / (10 - 2) = 0.5, times the modifier 2.
			Assert.Equal(1f, decisionMaker.EvaluateDecision("a").Score);

			decisionMaker.ScoreTransferFunctionDelegate = (element, score) => score + 1f;
			decisionMaker.OverrideAIParameter("Output1", 10f);
			// With the override at 10, (10 - 2) / 8 = 1, times 2 gives 2, and the transfer adds 1
			// to give 3.
			Assert.Equal(3f, decisionMaker.EvaluateDecision("a").Score);
			decisionMaker.ClearAIParametersOverrides();
			decisionMaker.UnregisterAllOutput();
			// With the override cleared and no output registered, the expected 1 matches the
			// transfer's +1 on a zero score.
			Assert.Equal(1f, decisionMaker.EvaluateDecision("a").Score);
		}
	}
}
