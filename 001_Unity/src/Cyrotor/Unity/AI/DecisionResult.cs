using System.Collections.Generic;

namespace Cyrotor.Unity.AI
{
    /// <summary>
    /// The score of one element. An element whose prerequisites failed scores float.MinValue and
    /// carries the flags of the failed prerequisites.
    /// </summary>
    public struct DecisionResult
    {
        /// <summary>
        /// Orders results from the highest score to the lowest.
        /// </summary>
        public static readonly IComparer<DecisionResult> InverseComparer = Comparer<DecisionResult>.Create((left, right) => right.Score.CompareTo(left.Score));

        public DecisionResult(object element, StaticString[] failureFlags, float score)
        {
            this.Element = element;
            this.FailureFlags = failureFlags;
            this.Score = score;
        }

        public object Element { get; set; }

        public StaticString[] FailureFlags { get; set; }

        public float Score { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Element, this.Score);
        }
    }
}
