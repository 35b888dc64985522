/*
 * Collects the diagnostics of one evaluation run for the GUI debugger. BeginEvaluation rebuilds
 * the list of active output parameter names and records the start time. The Register and Retrieve
 * methods find or create an element's entry through GetOrCreateData and forward the values to it.
 * EndEvaluation records the end time and orders the elements by final interest, highest first. The
 * debugger reads ElementEvaluationData, and ToString supplies the label shown in its combo box.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Unity.AI.Decision;



namespace Cyrotor.Unity.AI.Evaluation.Diagnostics
{
	public class EvaluationData<TElement, TContext> where TContext : IDecisionMakerContext
	{
		public List<ElementEvaluationData<TElement, TContext>> ElementEvaluationData = new List<ElementEvaluationData<TElement, TContext>>();

		public List<OutputInformations> OutputAIParameters = new List<OutputInformations>();

		public DateTime EndTime;

		/// <summary>
		/// -1 means no turn. A value of 0 or more is shown one-based, so turn 0 appears as "Turn
		/// 1".
		/// </summary>
		public int Turn = -1;

		public string Title = string.Empty;

		public DateTime StartTime;



		/// <summary>
		/// Meaningful only once EndEvaluation has set EndTime after BeginEvaluation set StartTime.
		/// </summary>
		public TimeSpan EvaluationDuration
		{
			get
			{
				return EndTime - StartTime;
			}
		}



		public void RegisterOutputScore(TElement element, IAIParameter<TContext> aiParameter, float rawValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			elementData.RegisterOutputScore(aiParameter, rawValue);
		}



		public void RegisterOutputScoreFromConversion(TElement element, IAIParameter<TContext> aiParameter, float rawValue, IAIParameterConverter<TContext> aiParameterConverter, float convertedOutputRawValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			elementData.RegisterOutputScoreFromConversion(aiParameter, rawValue, aiParameterConverter, convertedOutputRawValue);
		}


		public AIHeuristicAnalyser.Context RetrieveUtilityDebugContext(TElement element, StaticString outputName, float rawValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			return elementData.RetrieveUtilityDebugContext(outputName, rawValue);
		}



		public void RegisterInterest(TElement element, StaticString outputName, float utilityValue, float contextWeight, float interestValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			elementData.RegisterInterest(outputName, utilityValue, contextWeight, interestValue);
		}



		/// <summary>
		/// Opens a "Final interest function" scope on the element's final interest context.
		/// RegisterFinalInterest closes it with the same label, so those two calls must come in
		/// that order.
		/// </summary>
		public AIHeuristicAnalyser.Context RetrieveFinalInterestDebugContext(TElement element, float globalInterestValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			elementData.FinalInterestDebugContext.BeginScope("Final interest function", globalInterestValue, AIHeuristicAnalyser.Scope.ScopeOperation.None);
			return elementData.FinalInterestDebugContext;
		}


		public void RegisterFinalInterest(TElement element, float globalInterestValue, float finalInterestValue)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			elementData.FinalInterestDebugContext.EndScope("Final interest function", finalInterestValue);
			elementData.RegisterFinalInterest(globalInterestValue, finalInterestValue);
		}



		/// <summary>
		/// Outputs that are not active are skipped, so OutputAIParameters lists only the active
		/// parameter names.
		/// </summary>
		public void BeginEvaluation(IEnumerable<ElementEvaluator<TElement, TContext>.OutputInfo> outputInfos)
		{
			this.OutputAIParameters.Clear();

			Cyrotor.Diagnostics.Assert(OutputAIParameters != null);

			foreach (var outputInfo in outputInfos)
			{
				if (!outputInfo.IsActive)
				{
					continue;
				}

				this.OutputAIParameters.Add(new OutputInformations(outputInfo.OutputAIParameterName));
			}

			this.StartTime = DateTime.Now;
		}



		public void EndEvaluation()
		{
			// The comparison negates CompareTo to sort in descending order. List.Sort is not
			// stable, so elements with equal final interest may change order.
			this.EndTime = DateTime.Now;

			// Sort the data in decreasing order
			this.ElementEvaluationData.Sort((left, right) => -1 * left.FinalInterest.CompareTo(right.FinalInterest));
		}



		public AIHeuristicAnalyser.Context RetrieveContextWeightDebugContext(TElement element, StaticString outputName)
		{
			var elementData = this.GetOrCreateData(element);
			Cyrotor.Diagnostics.Assert(elementData != null);

			return elementData.RetrieveContextWeightDebugContext(outputName);
		}



		/// <summary>
		/// For example, Title "Attack" with Turn 2 gives "Attack - Turn 3 - " followed by the short
		/// start time. A title without a turn shows the short date instead of the time.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrEmpty(this.Title))
			{
				if (this.Turn >= 0)
				{
					return string.Format("{0} - Turn {1} - {2}", Title, this.Turn + 1, this.StartTime.ToShortTimeString());
				}

				return string.Format("{0} - {1}", Title, this.StartTime.ToShortDateString());
			}

			if (this.Turn >= 0)
			{
				return string.Format("Turn {0} - {1}", this.Turn + 1, this.StartTime.ToShortTimeString());
			}

			return this.StartTime.ToShortTimeString();
		}



		/// <summary>
		/// Checks the last entry first, so consecutive calls for the same element skip the linear
		/// Find. Otherwise it searches the list using Equals, and if nothing matches it appends a
		/// new entry. Each element therefore has at most one entry.
		/// </summary>
		private ElementEvaluationData<TElement, TContext> GetOrCreateData(TElement element)
		{
			ElementEvaluationData<TElement, TContext> elementData = (this.ElementEvaluationData.Count > 0) ? this.ElementEvaluationData[this.ElementEvaluationData.Count - 1] : null;

			if (elementData == null || !elementData.Element.Equals(element))
			{
				elementData = this.ElementEvaluationData.Find((match) =>
				{
					return match.Element.Equals(element);
				});
			}

			if (elementData == null)
			{
				elementData = new ElementEvaluationData<TElement, TContext>(element);
				this.ElementEvaluationData.Add(elementData);
			}

			return elementData;
		}



		/// <summary>
		/// Holds the name of one active output parameter, as recorded by BeginEvaluation.
		/// </summary>
		public class OutputInformations
		{
			public StaticString AIParameterName;



			public OutputInformations(StaticString aiParameterName)
			{
				this.AIParameterName = aiParameterName;
			}
		}
	}
}
