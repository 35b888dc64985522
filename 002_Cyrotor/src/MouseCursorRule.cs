/*
 * Decides whether a mouse cursor rule read from XML applies. Load turns the serialized cursor
 * name, access level and condition tree into cached values. Valid then checks the cached
 * accessibility against the running application's and evaluates the condition against a list of
 * keys. Load must run before Valid, because Valid reads only the cached fields.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MouseCursorRule : DatatableElement {
    private static string[] accessibilityNames;
    private static Accessibility[] accessibilityValues;
    private StaticString guiCursorNameStaticString;
    private Accessibility accessibility;

    public StaticString GuiCursorNameStaticString {
        get {
            return this.guiCursorNameStaticString;
        }
    }

    [XmlAttribute("GuiCursorName")]
    public string GuiCursorName { get; set; }

    [XmlAttribute("Priority")]
    public int Priority { get; set; }

    [XmlAttribute("AccessLevel")]
    public string AccessLevel { get; set; }

    [XmlElement("Condition")]
    public MouseCursorRuleCondition Condition { get; set; }

    public bool Valid(List<StaticString> keys) {
        // A rule whose accessibility ranks below the application's is rejected before its
        // condition is looked at.
        if (this.accessibility < Application.Version.Accessibility) {
            return false;
        }
        // A rule with no condition passes on accessibility alone.
        if (this.Condition == null) {
            return true;
        }
        return this.Condition.Valid(keys);
    }

    public void Load() {
        this.guiCursorNameStaticString = this.GuiCursorName;
        this.accessibility = Accessibility.All;
        if (this.AccessLevel != null && this.AccessLevel != string.Empty) {
            // The enum's names and values are cached once and shared by every rule. GetNames and
            // GetValues list members in the same order, so index i in one array matches index i in
            // the other.
            if (MouseCursorRule.accessibilityNames == null) {
                MouseCursorRule.accessibilityNames = Enum.GetNames(typeof(Accessibility));
                MouseCursorRule.accessibilityValues = (Accessibility[])Enum.GetValues(typeof(Accessibility));
            }
            bool accessLevelFound = false;
            for (int i = 0; i < MouseCursorRule.accessibilityNames.Length; i++) {
                // Matching is exact and case-sensitive. An unknown name logs an error and leaves
                // the rule at All.
                if (this.AccessLevel == MouseCursorRule.accessibilityNames[i]) {
                    this.accessibility = MouseCursorRule.accessibilityValues[i];
                    accessLevelFound = true;
                    break;
                }
            }
            if (!accessLevelFound) {
                Diagnostics.LogError("Unable to find accessibility [{0}] of MouseCursorRule [{1}]", new object[] {
                    this.AccessLevel,
                    this.Name
                });
            }
        }
        if (this.Condition != null) {
            this.Condition.Load();
        }
    }
}
