/*
 * Draws a debug view of a DiplomaticRelationScore with Unity immediate-mode GUILayout calls, so it
 * runs inside GUI drawing code. For each name's aggregate it prints the total and trend, then
 * lists the modifiers of that name underneath. Categories met along the way are collected in a
 * shared static buffer, and the view ends with a score per category. The caller keeps the "ignore"
 * toggle state through the ref argument between frames.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;
using System.Linq;

public static class DiplomaticRelationScoreDebugger
{
    /// <summary>
    /// The indentation unit: one unit for aggregate lines, two for modifier lines and one for
    /// category lines.
    /// </summary>
    private const string Tabulation = "        ";

    /// <summary>
    /// Reused across calls and cleared at the start of each one, so it only holds the categories of
    /// the current draw.
    /// </summary>
    private static List<StaticString> categoriesBuffer = new List<StaticString>();

    /// <summary>
    /// Throws on a null score. The fancyLayout flag is passed negated to every Format call.
    /// </summary>
    public static void DiplomaticRelationScoreViewer(DiplomaticRelationScore diplomaticRelationScore, ref bool ignoreNulModifiers, bool fancyLayout = false)
    {
        if (diplomaticRelationScore == null)
        {
            throw new ArgumentNullException("diplomaticRelationScore");
        }

        // Returns the new toggle state, which is written back to the caller through the ref
        // argument.
        ignoreNulModifiers = UnityEngine.GUILayout.Toggle(ignoreNulModifiers, "Ignore Nul Modifiers");

        UnityEngine.GUILayout.Label(Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "Total Score: <b>{0}</b> ({1}) - <size=10>Default turn duration factor: {2}</size>", GuiFormater.FormatGui(diplomaticRelationScore.Value, false, false, false, 2), GuiFormater.FormatGui(diplomaticRelationScore.Trend, false, false, true, 1), diplomaticRelationScore.DefaultTurnDurationFactor));

        categoriesBuffer.Clear();

        Cyrotor.Diagnostics.Assert(diplomaticRelationScore.MofifiersDatas != null);
        foreach (DiplomaticRelationScore.ModifiersData modifiersData in diplomaticRelationScore.MofifiersDatas)
        {
            string indent = string.Format("{0}", Tabulation);

            // When the toggle is on, names whose clamped total is essentially zero are hidden, and
            // their categories are not listed unless another visible name shares them.
            if (ignoreNulModifiers && Mathf.Abs(modifiersData.TotalValue) <= float.Epsilon)
            {
                continue;
            }

            categoriesBuffer.AddOnce(modifiersData.Category);

            StaticString modifierName = modifiersData.Name;

            UnityEngine.GUILayout.Label(Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "{0}<b>{2}</b> ({3}) from <color=lightblue>{1}</color> in <color=orange>{4}</color>", indent, modifierName, GuiFormater.FormatGui(modifiersData.TotalValue, false, false, true, 2), GuiFormater.FormatGui(modifiersData.TotalTrend, false, false, true, 1), modifiersData.Category));

            indent = string.Format("{0}{0}", Tabulation);

            // Scans every modifier for each aggregate and keeps those whose definition name
            // matches, so the cost grows with names times modifiers.
            foreach (DiplomaticRelationScoreModifier diplomaticRelationScoreModifier in diplomaticRelationScore.Debug_Mofifiers)
            {
                Diagnostics.Assert(diplomaticRelationScoreModifier != null);

                if (diplomaticRelationScoreModifier.Definition.Name != modifierName)
                {
                    continue;
                }

                DiplomaticRelationScoreDebugger.DiplomaticRelationScoreModifierViewer(indent, diplomaticRelationScoreModifier, fancyLayout);
            }
        }

        UnityEngine.GUILayout.Label(Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "<b>Scores by categories</b>"));
        for (int i = 0; i < categoriesBuffer.Count; i++)
        {
            StaticString categoryName = categoriesBuffer[i];
            // Category totals are recomputed through GetScoreByCategory rather than summed from
            // the lines shown above.
            UnityEngine.GUILayout.Label(Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "{0}<color=orange>{1}</color>: <b>{2}</b>", Tabulation, categoryName, GuiFormater.FormatGui(diplomaticRelationScore.GetScoreByCategory(categoryName), false, false, false, 2)));
        }
    }

    /// <summary>
    /// Builds a text explaining the modifier's score, then prints it with the trend, curve
    /// progression, id and turn duration factor.
    /// </summary>
    private static void DiplomaticRelationScoreModifierViewer(string indent, DiplomaticRelationScoreModifier diplomaticRelationScoreModifier, bool fancyLayout)
    {
        if (diplomaticRelationScoreModifier == null)
        {
            throw new ArgumentNullException("diplomaticRelationScoreModifier");
        }

        string scoreExplanation = string.Empty;
        // A comparison against Single.Epsilon succeeds for any difference at all, so the
        // multiplier counts as set whenever it is not exactly 1.
        if (Math.Abs(diplomaticRelationScoreModifier.Multiplier - 1f) > Single.Epsilon)
        {
            if (Math.Abs(diplomaticRelationScoreModifier.PersonalityMultiplier - 1f) > Single.Epsilon)
            {
                // For example, a multiplier of 2 and a personality multiplier of 0.5 show the
                // internal value followed by "x 2 x P(0.5)".
                scoreExplanation = Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "<b>{0}</b><size=11> x {1} x P({2})</size>", GuiFormater.FormatGui(diplomaticRelationScoreModifier.Debug_InternalValue, false, false, true, 2), diplomaticRelationScoreModifier.Multiplier, diplomaticRelationScoreModifier.PersonalityMultiplier);
            }
            else
            {
                scoreExplanation = Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "<b>{0}</b><size=11> x {1}</size>", GuiFormater.FormatGui(diplomaticRelationScoreModifier.Debug_InternalValue, false, false, true, 2), diplomaticRelationScoreModifier.Multiplier);
            }
        }
        else if (Math.Abs(diplomaticRelationScoreModifier.PersonalityMultiplier - 1f) > Single.Epsilon)
        {
            scoreExplanation = Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "<b>{0}</b><size=11> x P({1})</size>", GuiFormater.FormatGui(diplomaticRelationScoreModifier.Debug_InternalValue, false, false, true, 2), diplomaticRelationScoreModifier.PersonalityMultiplier);
        }
        else
        {
            // When both multipliers are exactly 1, the final Value is shown instead of
            // Debug_InternalValue.
            scoreExplanation = Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "<b>{0}</b>", GuiFormater.FormatGui(diplomaticRelationScoreModifier.Value, false, false, true, 2));
        }

        UnityEngine.GUILayout.Label(Cyrotor.Unity.UI.GUILayout.Format(!fancyLayout, "{0}{2} ({3}) | <size=10>Progression: {4} | Id: {1} | Turn duration factor: {5}</size>", indent, diplomaticRelationScoreModifier.Id, scoreExplanation, GuiFormater.FormatGui(diplomaticRelationScoreModifier.Trend, false, false, true, 2), GuiFormater.FormatGui(diplomaticRelationScoreModifier.CurveProgressionPercent, true, false, false, 2), diplomaticRelationScoreModifier.TurnDurationFactor));
    }
}
