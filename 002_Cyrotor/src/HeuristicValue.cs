/*
 * Wraps a float score that AI heuristics build up step by step through arithmetic, clamping,
 * curve, min and max calls. Each call updates Value and passes a description to the logging and
 * scope helpers. When the modding-tools preference is on at construction, an analyser context is
 * attached so the steps can be shown as a foldout tree through Display; otherwise HeuristicContext
 * stays null. Calls that take another HeuristicValue nest that value's context inside a scope of
 * this one, so a score built from sub-scores keeps their history.
 */
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Localization.Symbols;
using System;
using UnityEngine;

public class HeuristicValue
{
  /// <summary>
  /// The preference is read once, so changing it later does not add or remove the context. A zero
  /// base value is not logged.
  /// </summary>
  public HeuristicValue(float x = 0)
  {
    Value = x;
    if (Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
    {
      HeuristicContext = new AIHeuristicAnalyser.Context();
      if (x != 0)
      {
        HeuristicContext.Log("Base value = {0}", new object[] { x.ToString() });
      }
    }
  }

  public float Value { get; set; }

  public AIHeuristicAnalyser.Context HeuristicContext { get; private set; }

  /// <summary>
  /// HeuristicContext.Root is used directly, so this needs a context, which exists only when
  /// modding tools were on at construction. The toggle keeps the expand state on the root scope,
  /// and the expanded tree is drawn indented by 15 pixels.
  /// </summary>
  public void Display(string format, params object[] parameters)
  {
    string text = string.Format(format, parameters);
    HeuristicContext.Root.FoldoutState = GUILayout.Toggle(HeuristicContext.Root.FoldoutState, text);
    if (HeuristicContext.Root.FoldoutState)
    {
      GUILayout.BeginHorizontal();
      GUILayout.Space(15f);
      GUILayout.BeginVertical();
      AIHeuristicAnalyser.GUILayoutDebugger(HeuristicContext);
      GUILayout.EndVertical();
      GUILayout.EndHorizontal();
    }
  }

  /// <summary>
  /// Each float overload updates Value first and then logs. The float LogOperation has an empty
  /// body, so these steps leave nothing in the context.
  /// </summary>
  public void Add(float operand, string format, params object[] parameters)
  {
    Value += operand;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Addition, operand, format, parameters);
  }

  public void Subtract(float operand, string format, params object[] parameters)
  {
    Value -= operand;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Subtraction, operand, format, parameters);
  }

  public void Multiply(float operand, string format, params object[] parameters)
  {
    Value *= operand;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Multiplication, operand, format, parameters);
  }

  public void Divide(float operand, string format, params object[] parameters)
  {
    // Float division never throws: dividing by 0 gives an infinity, or NaN when Value is also 0.
    Value /= operand;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Division, operand, format, parameters);
  }

  public void Power(float operand, string format, params object[] parameters)
  {
    // Math.Pow works in double and the result is cast back. A negative Value with a fractional
    // exponent gives NaN.
    Value = (float)Math.Pow(Value, operand);
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Power, operand, format, parameters);
  }

  public void Boost(float operand, string format, params object[] parameters)
  {
    Value = AILayer.Boost(Value, operand);
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Boost, operand, format, parameters);
  }

  /// <summary>
  /// The HeuristicValue overloads format the description first, then nest the operand's context
  /// under it. The operand must not be null, because its Value is read directly.
  /// </summary>
  public void Add(HeuristicValue operand, string format, params object[] parameters)
  {
    Value += operand.Value;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Addition, operand, string.Format(format, parameters));
  }

  public void Subtract(HeuristicValue operand, string format, params object[] parameters)
  {
    Value -= operand.Value;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Subtraction, operand, string.Format(format, parameters));
  }

  public void Multiply(HeuristicValue operand, string format, params object[] parameters)
  {
    Value *= operand.Value;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Multiplication, operand, string.Format(format, parameters));
  }

  public void Divide(HeuristicValue operand, string format, params object[] parameters)
  {
    Value /= operand.Value;
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Division, operand, string.Format(format, parameters));
  }

  public void Power(HeuristicValue operand, string format, params object[] parameters)
  {
    Value = (float)Math.Pow(Value, operand.Value);
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Power, operand, string.Format(format, parameters));
  }

  public void Boost(HeuristicValue operand, string format, params object[] parameters)
  {
    Value = AILayer.Boost(Value, operand.Value);
    LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation.Boost, operand, string.Format(format, parameters));
  }

  /// <summary>
  /// The log is written before Value changes, so it shows both inputs. For example, Value 3 and
  /// operand 1 log "Min(3.00, 1.00)" in a culture with two decimal digits, and then Value becomes
  /// 1.
  /// </summary>
  public void Min(float operand, string format, params object[] parameters)
  {
    Log("Min({0}, {1}): {2}", new object[]
    {
      Value.ToString("F"),
      operand.ToString("F"),
      string.Format(format, parameters)
    });
    Value = Math.Min(Value, operand);
  }

  public void Min(HeuristicValue operand, string format, params object[] parameters)
  {
    // The text is built before Value changes, so the scope is named after both inputs, while
    // EndScope receives the result.
    string text = string.Format("Min({0}, {1}): {2}", new object[]
    {
      Value.ToString("F"),
      operand.Value.ToString("F"),
      string.Format(format, parameters)
    });
    // Inside the scope, the current value is logged first, then the operand's history, and the
    // scope closes with the new Value.
    BeginScope(AIHeuristicAnalyser.Scope.ScopeOperation.Maximum, text);
    Log(string.Format(" {0} ({1})", Value.ToString("F"), "Current Value"), new object[0]);
    DumpContextFromWithHeader(operand.HeuristicContext);
    Value = Math.Min(Value, operand.Value);
    EndScope(Value, text);
  }

  public void Max(float operand, string format, params object[] parameters)
  {
    Log("Max({0}, {1}): {2}", new object[]
    {
      Value.ToString("F"),
      operand.ToString("F"),
      string.Format(format, parameters)
    });
    Value = Math.Max(Value, operand);
  }

  public void Max(HeuristicValue operand, string format, params object[] parameters)
  {
    string text = string.Format("Max({0}, {1}) '{2}'", new object[]
    {
      Value.ToString("F"),
      operand.Value.ToString("F"),
      string.Format(format, parameters)
    });
    BeginScope(AIHeuristicAnalyser.Scope.ScopeOperation.Maximum, text);
    Log(string.Format(" {0} ({1})", Value.ToString("F"), "Current Value"), new object[0]);
    DumpContextFromWithHeader(operand.HeuristicContext);
    Value = Math.Max(Value, operand.Value);
    EndScope(Value, text);
  }

  public void BeginScope(string name)
  {
  }

  public void BeginScope(AIHeuristicAnalyser.Scope.ScopeOperation operation, float score, string name)
  {
  }

  public void EndScope(float score, string name)
  {
  }

  /// <summary>
  /// Uses the current Value as the scope's starting score.
  /// </summary>
  public void BeginScope(AIHeuristicAnalyser.Scope.ScopeOperation operation, string name)
  {
    BeginScope(operation, Value, name);
  }

  /// <summary>
  /// Closes the scope with the current Value as its score.
  /// </summary>
  public void EndScope(string name)
  {
    EndScope(Value, name);
  }

  public void Clamp01()
  {
    Log("Clamp [0, 1]", new object[0]);
    // Values outside the range are pinned to the nearer bound, e.g. 1.4 becomes 1 and -0.2 becomes
    // 0.
    Value = Mathf.Clamp01(Value);
  }

  public void Clamp(float low, float high)
  {
    Log("Clamp [{0}, {1}]", new object[] { low, high });
    Value = Mathf.Clamp(Value, low, high);
  }

  /// <summary>
  /// A null curve leaves Value unchanged; otherwise Value is replaced by the curve sampled at the
  /// current Value.
  /// </summary>
  public void Curve(Cyrotor.Unity.Framework.AnimationCurve curve)
  {
    if (curve == null)
    {
      Log("Curve 'null', do nothing", new object[0]);
      return;
    }
    float curveValue = curve.Evaluate(Value);
    Log("Curve '{0}', {1}->{2}", new object[] { curve.Name, Value, curveValue });
    Value = curveValue;
  }

  /// <summary>
  /// The context is cleared but kept, so a reused instance goes on logging if it was created with
  /// one.
  /// </summary>
  public virtual void Reset()
  {
    Value = 0;
    if (HeuristicContext != null)
    {
      HeuristicContext.Clear();
    }
  }

  public void Log(string format, params object[] parameters)
  {
  }

  /// <summary>
  /// Orders by Value using float.CompareTo, which places NaN below every number; other must not be
  /// null.
  /// </summary>
  public int CompareTo(HeuristicValue other)
  {
    return Value.CompareTo(other.Value);
  }

  public void DumpContextFromWithHeader(AIHeuristicAnalyser.Context sourceContext)
  {
  }

  /// <summary>
  /// Returns when there is nothing to dump. A context created with modding tools off has no context
  /// at all.
  /// </summary>
  public void DumpContextFrom(AIHeuristicAnalyser.Context sourceContext)
  {
    if (sourceContext == null || sourceContext.Root == null)
    {
      return;
    }
    AIHeuristicAnalyser.Scope scope = sourceContext.Root;
    // When the root holds exactly one child scope, and that child is tagged Maximum (as Min and
    // Max tag theirs), the child is dumped in place of the root, which saves one level of nesting.
    if (scope.Data != null && scope.Data.Count == 1)
    {
      AIHeuristicAnalyser.Scope childScope = scope.Data[0] as AIHeuristicAnalyser.Scope;
      if (childScope != null && childScope.Operation == AIHeuristicAnalyser.Scope.ScopeOperation.Maximum)
      {
        scope = childScope;
      }
    }
    DumpContextFrom(scope);
  }

  public void DumpContextFrom(AIHeuristicAnalyser.Scope sourceScope)
  {
  }

  public void LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation operation, float value, string format, params object[] parameters)
  {
  }

  /// <summary>
  /// The scope opens with score 0 and closes with the operand's value, so it shows what was
  /// contributed. The operand's context may be null, which DumpContextFrom accepts.
  /// </summary>
  public void LogOperation(AIHeuristicAnalyser.Scope.ScopeOperation operation, HeuristicValue value, string name)
  {
    BeginScope(operation, 0f, name);
    DumpContextFrom(value.HeuristicContext);
    EndScope(value.Value, name);
  }

  /// <summary>
  /// A null HeuristicValue converts to 0 rather than throwing, so unset scores can still be used in
  /// float arithmetic.
  /// </summary>
  public static implicit operator float(HeuristicValue other)
  {
    if (other == null)
    {
      return 0;
    }
    return other.Value;
  }
}
