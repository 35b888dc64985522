/*
 * Holds a fixed attack-score example and a debug tracer that records nested, scored scopes and log
 * lines as a tree. The static Log, BeginScope and EndScope wrappers forward to a Context only when
 * HEURISTIC_DEBUG is defined and the context is not null. A Context starts with a hidden root
 * Scope. BeginScope pushes a child Scope into the current one and descends, EndScope climbs back
 * to the parent, and Log appends a Data leaf to the current Scope. Scopes must close in reverse
 * order of opening, Dispose closes the root last, and ToString renders the tree with one indent
 * level per depth.
 */
namespace WIP
{
    using System;
    using System.Collections.Generic;
    using Cyrotor;
    using Cyrotor.Test;

    using System.Diagnostics;

    public static class AIHeuristicAnalyser
    {
        [UnitTestMethodAttribute("AI")]
        public static void UnitTest_HeuristicAnalyser(UnitTestResult unitTestResult)
        {
            unitTestResult.Start();
            string expectedHeuristic = string.Empty;
            AIHeuristicAnalyser.HeuristicExample(null);
            unitTestResult.Success(expectedHeuristic);
        }

        /// <summary>
        /// Builds a score from fixed sample values: start at 2, add friendly count times enemy
        /// count, add the initiative difference, subtract the dissuasion factor times enemy count
        /// and a flat penalty, then scale by one plus the randomization. With the values here: 2 +
        /// 4*2 = 10, + 0 = 10, - 2*2 = 6, - 5 = 1, then 1 + 1*0.2 = 1.2 is returned.
        /// </summary>
        public static float HeuristicExample(AIHeuristicAnalyser.Context debugContext)
        {
            float friendlyCount = 4.0f;
            float enemyCount = 2.0f;
            float thisInitativeAndThisAttackCountDifference = 0f;
            float initiativeDissuasionFactor = 2f;
            float initiativeDissuasionFlat = 5f;
            float randomization = 0.2f;
            float heuristicAccumulator = 0f;

            // definitely want to attack.
            heuristicAccumulator = 2;

            heuristicAccumulator += friendlyCount * enemyCount;

            heuristicAccumulator += thisInitativeAndThisAttackCountDifference;

            // initiative is dangerous.
            heuristicAccumulator -= initiativeDissuasionFactor * enemyCount;
            heuristicAccumulator -= initiativeDissuasionFlat;

            // Adds a fraction of the running total itself, so a negative total moves further from
            // zero rather than closer to it.
            heuristicAccumulator += heuristicAccumulator * randomization;
            return heuristicAccumulator;
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method, with their argument
        /// expressions, are dropped unless HEURISTIC_DEBUG is defined in the calling code; a null
        /// context also makes it do nothing.
        /// </summary>
        [Conditional("HEURISTIC_DEBUG")]
        public static void Log(AIHeuristicAnalyser.Context context, string format, params object[] parameters)
        {
            if (context == null)
            {
                return;
            }

            context.Log(format, parameters);
        }

        /// <summary>
        /// Same conditional and null guard as Log; opens a named child scope that records the score
        /// at that point.
        /// </summary>
        [Conditional("HEURISTIC_DEBUG")]
        public static void BeginScope(AIHeuristicAnalyser.Context context, string name, float score)
        {
            if (context == null)
            {
                return;
            }

            context.BeginScope(name, score);
        }

        /// <summary>
        /// Same conditional and null guard as Log; the name must match the scope currently open or
        /// the context logs an error instead of closing it.
        /// </summary>
        [Conditional("HEURISTIC_DEBUG")]
        public static void EndScope(AIHeuristicAnalyser.Context context, string name, float score)
        {
            if (context == null)
            {
                return;
            }

            context.EndScope(name, score);
        }

        #region Heuristic Debug Struct

        /// <summary>
        /// Leaf entry holding one already formatted log line; it renders as the indent, the text
        /// and a newline.
        /// </summary>
        public struct Data : AIHeuristicAnalyser.IData
        {
            public string Value;

            public Data(string data)
            {
                this.Value = data;
            }

            public string ToString(string indent)
            {
                return indent + this.Value + "\n";
            }
        }

        /// <summary>
        /// Owns the scope tree for one trace; CurrentScope is where new scopes and log lines go and
        /// becomes null only after the root is closed.
        /// </summary>
        public class Context : IDisposable
        {
            public AIHeuristicAnalyser.Scope CurrentScope;

            private AIHeuristicAnalyser.Scope root;

            /// <summary>
            /// The root is named "$root" with a NaN score, and Dispose closes it by that same name.
            /// </summary>
            public Context()
            {
                this.root = new AIHeuristicAnalyser.Scope(null, "$root", float.NaN);
                this.CurrentScope = this.root;
            }

            /// <summary>
            /// Closing "$root" succeeds only when every scope opened with BeginScope has been
            /// ended; otherwise EndScope logs a name mismatch and the second assert fails because
            /// CurrentScope is still a child.
            /// </summary>
            public void Dispose()
            {
                Diagnostics.Assert(this.CurrentScope != null);
                this.EndScope("$root", float.NaN);
                Diagnostics.Assert(this.CurrentScope == null);
            }

            public void BeginScope(string name, float score)
            {
                Diagnostics.Assert(this.CurrentScope != null);

                AIHeuristicAnalyser.Scope scope;
                // The child keeps a link to its parent, so EndScope can climb back without a
                // separate stack.
                scope = new AIHeuristicAnalyser.Scope(this.CurrentScope, name, score);
                this.CurrentScope.Data.Add(scope);
                this.CurrentScope = scope;
            }

            public void EndScope(string name, float score)
            {
                Diagnostics.Assert(this.CurrentScope != null);

                // A mismatched name leaves the current scope open with its end score unset, and
                // CurrentScope does not move.
                if (this.CurrentScope.Name != name)
                {
                    Diagnostics.LogError("Can't close scope '{0}' because it is not oppened. Current scope: '{1}'.", name, this.CurrentScope.Name);
                    return;
                }

                this.CurrentScope.ScoreAtEnd = score;
                this.CurrentScope = this.CurrentScope.Parent;
            }

            public void Log(string format, object[] parameters)
            {
                if (format == null)
                {
                    throw new ArgumentNullException("format");
                }

                Diagnostics.Assert(this.CurrentScope != null);
                // With no parameters the format text is stored verbatim, so braces in it are not
                // parsed; with parameters, string.Format throws a FormatException if the
                // placeholders do not match them.
                this.CurrentScope.RegisterLog(parameters == null || parameters.Length == 0 ? format : string.Format(format, parameters));
            }

            /// <summary>
            /// Renders only the root's children, each starting with no indent, so the "$root" line
            /// itself never appears.
            /// </summary>
            public override string ToString()
            {
                string debug = string.Empty;
                for (int index = 0; index < this.root.Data.Count; ++index)
                {
                    debug += this.root.Data[index].ToString(string.Empty);
                }

                return debug;
            }
        }

        /// <summary>
        /// Inner node of the trace tree; Data keeps child scopes and log lines in the order they
        /// were added.
        /// </summary>
        public class Scope : AIHeuristicAnalyser.IData
        {
            public List<AIHeuristicAnalyser.IData> Data = new List<AIHeuristicAnalyser.IData>();
            public AIHeuristicAnalyser.Scope Parent;
            public string Name;
            public float ScoreAtBegining;
            public float ScoreAtEnd;

            public Scope(AIHeuristicAnalyser.Scope parent, string name, float scoreAtBegining)
            {
                this.Parent = parent;
                this.Name = name;
                this.ScoreAtBegining = scoreAtBegining;
            }

            public string ToString(string indent)
            {
                // Header is indent, name, two spaces, start score, "->" and end score; the end
                // shows "?" only when it is NaN. A scope "Attack" begun at 2 and ended at 6 gives
                // "Attack  2->6". A scope never passed to EndScope keeps the float default and
                // shows 0.
                string debug = string.Format("{3}{0}  {1}->{2}\n", this.Name, this.ScoreAtBegining, !float.IsNaN(this.ScoreAtEnd) ? this.ScoreAtEnd.ToString() : "?", indent);

                for (int index = 0; index < this.Data.Count; ++index)
                {
                    // Each child gets the parent's indent plus "|    ", so lines two levels deep
                    // start with two such bars.
                    debug += this.Data[index].ToString(indent + "|    ");
                }

                return debug;
            }

            public void RegisterLog(string data)
            {
                this.Data.Add(new AIHeuristicAnalyser.Data(data));
            }
        }

        /// <summary>
        /// Shared rendering contract that lets a Scope's Data list mix child scopes and log lines.
        /// </summary>
        public interface IData
        {
            string ToString(string indent);
        }

        #endregion
    }
}
