#if !AI_DISABLE

#define HEURISTIC_DEBUG

namespace Cyrotor.Unity.AI
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Cyrotor;
    using Cyrotor.Test;
    using UnityEngine;

    public static class AIHeuristicAnalyser
    {
        private const float RowHeight = 20f;

        private const float IndentWidth = 20f;

        private static GUIStyle normalStyle;

        private static GUIStyle boldStyle;

        private static Texture foldoutOffIcon;

        private static Texture foldoutOnIcon;

        public static Vector2 GUIDebugger(Rect rect, AIHeuristicAnalyser.Context utilityDebugContext, Vector2 scrollPosition)
        {
            InitializeGUIStyle();
            var rowCount = utilityDebugContext.Root.ComputeLineCount() - 1;
            var height = rowCount * RowHeight;
            float width = utilityDebugContext.Root.ComputeMaximumWidth(normalStyle, IndentWidth, new GUIContent());

            scrollPosition = GUI.BeginScrollView(rect, scrollPosition, new Rect(0, 0, width, height));
            ScopeOnGUI(utilityDebugContext.Root, width);
            GUI.EndScrollView(true);

            return scrollPosition;
        }

        public static void GUILayoutDebugger(AIHeuristicAnalyser.Context utilityDebugContext)
        {
            InitializeGUIStyle();

            GUILayout.BeginVertical();
            ScopeOnGUILayout(utilityDebugContext.Root, 0f);
            GUILayout.EndVertical();
        }

        private static void ScopeOnGUI(AIHeuristicAnalyser.Scope scope, float width)
        {
            float y = 0f;
            float x = 0f;
            for (int i = 0; i < scope.Data.Count; i++)
            {
                AIHeuristicAnalyser.IData data = scope.Data[i];

                if (data is AIHeuristicAnalyser.Data)
                {
                    AIHeuristicAnalyser.Data dataLine = (AIHeuristicAnalyser.Data)data;
                    float height = RowHeight;
                    Rect position = new Rect(x, y, width, height);
                    GUI.Label(position, dataLine.Value);
                    y += height;
                }
                else if (data is AIHeuristicAnalyser.Scope)
                {
                    AIHeuristicAnalyser.Scope subscope = (AIHeuristicAnalyser.Scope)data;
                    float height = RowHeight;
                    Rect position = new Rect(x, y, width, height);
                    GUI.Label(position, subscope.Title);
                    y += height;
                    int rowCount = subscope.ComputeLineCount() - 1;
                    height = rowCount * RowHeight;
                    Rect subscopePosition = new Rect(x + IndentWidth, y, width - IndentWidth, height);
                    GUI.BeginGroup(subscopePosition);
                    ScopeOnGUI(subscope, width - IndentWidth);
                    GUI.EndGroup();
                    y += height;
                }
            }
        }

        private static void ScopeOnGUILayout(AIHeuristicAnalyser.Scope scope, float indent)
        {
            for (int i = 0; i < scope.Data.Count; i++)
            {
                AIHeuristicAnalyser.IData data = scope.Data[i];

                if (data is AIHeuristicAnalyser.Data)
                {
                    AIHeuristicAnalyser.Data dataLine = (AIHeuristicAnalyser.Data)data;
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indent);
                    GUILayout.Label(dataLine.Value);
                    GUILayout.EndHorizontal();
                }
                else if (data is AIHeuristicAnalyser.Scope)
                {
                    AIHeuristicAnalyser.Scope subscope = (AIHeuristicAnalyser.Scope)data;
                    GUILayout.BeginHorizontal();
                    GUILayout.Space(indent);

                    if (GUILayout.Button(new GUIContent(subscope.Title, subscope.FoldoutState ? foldoutOffIcon : foldoutOnIcon), subscope.FoldoutState ? normalStyle : boldStyle))
                    {
                        subscope.FoldoutState = !subscope.FoldoutState;
                    }

                    GUILayout.EndHorizontal();

                    if (subscope.FoldoutState)
                    {
                        ScopeOnGUILayout(subscope, indent + IndentWidth);
                    }
                }
            }
        }

        private static void InitializeGUIStyle()
        {
            if (normalStyle == null)
            {
                normalStyle = new GUIStyle((GUIStyle)"label");
            }

            if (boldStyle == null)
            {
                boldStyle = new GUIStyle((GUIStyle)"label");
                boldStyle.fontStyle = FontStyle.Bold;
            }

            if (foldoutOffIcon == null)
            {
                foldoutOffIcon = Resources.Load("DebugUI/DownArrow") as Texture;
            }

            if (foldoutOnIcon == null)
            {
                foldoutOnIcon = Resources.Load("DebugUI/RightArrow") as Texture;
            }
        }

        [UnitTestMethod("AI", UnitTestMethodAttribute.Scope.Global)]
        public static void UnitTest_HeuristicAnalyser(UnitTestResult unitTestResult)
        {
            unitTestResult.Start();
            string label = string.Empty;

            AIHeuristicAnalyser.HeuristicExample(null);

            unitTestResult.Success(label);
        }

        public static float HeuristicExample(AIHeuristicAnalyser.Context debugContext)
        {
            float valueA = 4f;
            float valueB = 2f;
            float valueC = 0f;
            float valueD = 2f;
            float valueE = 5f;
            float valueF = 0.2f;
            float valueResult = 0f;
            valueResult = 2f;
            valueResult += valueA * valueB;
            valueResult += valueC;
            valueResult -= valueD * valueB;
            valueResult -= valueE;
            valueResult += valueResult * valueF;
            return valueResult;
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void Clear(AIHeuristicAnalyser.Context context)
        {
            if (context == null)
            {
                return;
            }

            context.Clear();
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void Log(AIHeuristicAnalyser.Context context, string format, params object[] parameters)
        {
            if (context == null)
            {
                return;
            }

            context.Log(format, parameters);
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void BeginScope(AIHeuristicAnalyser.Context context, string name, float score, AIHeuristicAnalyser.Scope.ScopeOperation operation = AIHeuristicAnalyser.Scope.ScopeOperation.None)
        {
            if (context == null)
            {
                return;
            }

            context.BeginScope(name, score, operation);
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void EndScope(AIHeuristicAnalyser.Context context, string name, float score)
        {
            if (context == null)
            {
                return;
            }

            context.EndScope(name, score);
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void CopyContextFrom(AIHeuristicAnalyser.Context destination, AIHeuristicAnalyser.Context source)
        {
            if (destination == null || source == null)
            {
                return;
            }

            destination.CurrentScope.Data.AddRange(source.Root.Data);
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void CopyContextFrom(AIHeuristicAnalyser.Context destination, AIHeuristicAnalyser.Scope source)
        {
            if (destination == null || source == null)
            {
                return;
            }

            destination.CurrentScope.Data.AddRange(source.Data);
        }

        [Conditional("HEURISTIC_DEBUG")]
        public static void LogOperation(AIHeuristicAnalyser.Context context, AIHeuristicAnalyser.Scope.ScopeOperation operation, float value, string format, params object[] parameters)
        {
            if (context == null)
            {
                return;
            }

            switch (operation)
            {
                case AIHeuristicAnalyser.Scope.ScopeOperation.Add:
                    context.Log(string.Format("+ {0} ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Subtract:
                    context.Log(string.Format("- {0} ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Boost:
                    context.Log(string.Format("boost({0}) ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Divide:
                    context.Log(string.Format("/ {0} ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Multiply:
                    context.Log(string.Format("* {0} ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Power:
                    context.Log(string.Format("^ {0} ({1})", value.ToString("F"), format), parameters);
                    break;
                case AIHeuristicAnalyser.Scope.ScopeOperation.Normalization:
                    context.Log(string.Format("Clamp({0}) ({1})", value.ToString("F"), format), parameters);
                    break;
                default:
                    context.Log(string.Format("{0} ({1})", value.ToString("F"), format), parameters);
                    break;
            }
        }

        public struct Data : IData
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

            public int ComputeLineCount()
            {
                return 1;
            }

            public float ComputeMaximumWidth(GUIStyle guiStyle, float indentWidth, GUIContent cache)
            {
                cache.text = this.Value;
                return guiStyle.CalcSize(cache).x;
            }
        }

        public class Context : IDisposable
        {
            public AIHeuristicAnalyser.Scope CurrentScope;

            private Scope currentRoot;

            public Context()
            {
                this.currentRoot = new AIHeuristicAnalyser.Scope(null, "$root", float.NaN, AIHeuristicAnalyser.Scope.ScopeOperation.None);

                this.CurrentScope = this.currentRoot;
            }

            public AIHeuristicAnalyser.Scope Root
            {
                get
                {
                    return this.currentRoot;
                }
            }

            public void Dispose()
            {
                Diagnostics.Assert(this.CurrentScope != null);
                this.EndScope("$root", float.NaN);
                Diagnostics.Assert(this.CurrentScope == null);
            }

            public void BeginScope(string name, float score, AIHeuristicAnalyser.Scope.ScopeOperation operation)
            {
                Diagnostics.Assert(this.CurrentScope != null);
                AIHeuristicAnalyser.Scope scope = new AIHeuristicAnalyser.Scope(this.CurrentScope, name, score, operation);
                this.CurrentScope.Data.Add(scope);
                this.CurrentScope = scope;
            }

            public void Clear()
            {
                this.CurrentScope = this.currentRoot;

                if (this.currentRoot != null)
                {
                    this.currentRoot.Data.Clear();
                }
            }

            public void EndScope(string name, float score)
            {
                Diagnostics.Assert(this.CurrentScope != null);
                if (this.CurrentScope.Name != name)
                {
                    Diagnostics.LogError("Can't close scope '{0}' because it is not oppened. Current scope: '{1}'.", new object[]
					{
						name,
						this.CurrentScope.Name
					});
                    return;
                }

                this.CurrentScope.ScoreAtEnd = score;
                this.CurrentScope = this.CurrentScope.Parent;
            }

            public void Log(string format, params object[] parameters)
            {
                if (format == null)
                {
                    throw new ArgumentNullException("format");
                }

                Diagnostics.Assert(this.CurrentScope != null);
                string data = (parameters != null) ? string.Format(format, parameters) : format;
                this.CurrentScope.RegisterLog(data);
            }

            public override string ToString()
            {
                string text = string.Empty;
                for (int i = 0; i < this.currentRoot.Data.Count; i++)
                {
                    text += this.currentRoot.Data[i].ToString(string.Empty);
                }

                return text;
            }
        }

        public class Scope : IData
        {
            public enum ScopeOperation
            {
                Add,
                Subtract,
                Normalization,
                Multiply,
                Divide,
                Boost,
                Power,
                None,
                Maximum,
                Constant,
                Addition = Add,
                Subtraction = Subtract,
                Multiplication = Multiply,
                Division = Divide,
            }

            public AIHeuristicAnalyser.Scope Parent;

            public string Name;

            public float ScoreAtBegining;

            public float ScoreAtEnd;

            public AIHeuristicAnalyser.Scope.ScopeOperation Operation;

            public List<IData> Data = new List<IData>();

            public Scope(AIHeuristicAnalyser.Scope parent, string name, float scoreAtBegining, AIHeuristicAnalyser.Scope.ScopeOperation operation)
            {
                this.Parent = parent;
                this.Name = name;
                this.ScoreAtBegining = scoreAtBegining;
                this.Operation = operation;
            }

            public string Title
            {
                get
                {
                    switch (this.Operation)
                    {
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Add:
                            return string.Format("+ {0} ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Subtract:
                            return string.Format("- {0} ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Boost:
                            return string.Format("boost({0}) ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Divide:
                            return string.Format("/ {0} ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Multiply:
                            return string.Format("* {0} ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Power:
                            return string.Format("^ {0} ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        case AIHeuristicAnalyser.Scope.ScopeOperation.Normalization:
                            return string.Format("Clamp({0}) ({1})", this.ScoreAtEnd.ToString("F"), this.Name);
                        default:
                            if (float.IsNaN(this.ScoreAtBegining))
                            {
                                return string.Format("{0}: {2}", this.Name, this.ScoreAtBegining.ToString("F"), this.ScoreAtEnd.ToString("F"));
                            }

                            return string.Format("{0}: {1} -> {2}", this.Name, this.ScoreAtBegining.ToString("F"), this.ScoreAtEnd.ToString("F"));
                    }
                }
            }

            public bool FoldoutState { get; set; }

            public string ToString(string indent)
            {
                string result = string.Format("{3}{0}  {1}->{2}\n", 
                    new object[] { this.Name, this.ScoreAtBegining, (!float.IsNaN(this.ScoreAtEnd)) ? this.ScoreAtEnd.ToString() : "?", indent });
                for (int i = 0; i < this.Data.Count; i++)
                {
                    result += this.Data[i].ToString(indent + "|    ");
                }

                return result;
            }

            public int ComputeLineCount()
            {
                int lineCount = 1;
                for (int i = 0; i < this.Data.Count; i++)
                {
                    lineCount += this.Data[i].ComputeLineCount();
                }

                return lineCount;
            }

            public float ComputeMaximumWidth(GUIStyle guiStyle, float indentWidth, GUIContent cache)
            {
                cache.text = this.Title;
                float maximumWidth = guiStyle.CalcSize(cache).x;
                for (int i = 0; i < this.Data.Count; i++)
                {
                    float dataWidth = indentWidth + this.Data[i].ComputeMaximumWidth(guiStyle, indentWidth, cache);
                    maximumWidth = Mathf.Max(maximumWidth, dataWidth);
                }

                return maximumWidth;
            }

            public void RegisterLog(string data)
            {
                this.Data.Add(new AIHeuristicAnalyser.Data(data));
            }
        }

        public interface IData
        {
            string ToString(string indent);

            int ComputeLineCount();

            float ComputeMaximumWidth(GUIStyle guiStyle, float indentWidth, GUIContent cache);
        }
    }
}
#endif
