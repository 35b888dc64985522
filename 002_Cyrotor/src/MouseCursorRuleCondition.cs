/*
 * Evaluates a tree of key conditions read from XML. A node without child conditions tests whether
 * its key is in the given list, and a node with children combines them with AND or OR. Not inverts
 * the result of any node. Load must run on the tree first so that each key is cached.
 */
using Cyrotor;
using System.Collections.Generic;
using System.Xml.Serialization;

public class MouseCursorRuleCondition {
    private StaticString keyStaticString;

    [XmlAttribute("Key")]
    public string Key { get; set; }

    [XmlAttribute("Not")]
    public bool Not { get; set; }

    [XmlAttribute("And")]
    public bool And { get; set; }

    [XmlElement("Conditions")]
    public MouseCursorRuleCondition[] Conditions { get; set; }

    public bool Valid(List<StaticString> keys) {
        // An empty Conditions array is treated like a missing one, so the node falls back to
        // testing its own key.
        if (this.Conditions == null || this.Conditions.Length == 0) {
            bool hasKey = keys.Contains(this.keyStaticString);
            return (!this.Not) ? hasKey : (!hasKey);
        }
        if (this.And) {
            bool allValid = true;
            int andConditionIndex = 0;
            // Stops at the first failing child, leaving allValid false and skipping the rest.
            while (andConditionIndex < this.Conditions.Length && (allValid = (allValid && this.Conditions[andConditionIndex].Valid(keys)))) {
                andConditionIndex++;
            }
            return (!this.Not) ? allValid : (!allValid);
        }
        bool anyValid = false;
        int orConditionIndex = 0;
        // Stops at the first child that passes. With children false, true, false the loop leaves
        // at index 1 and never evaluates the third, and Not then flips the result.
        while (orConditionIndex < this.Conditions.Length && !(anyValid = (anyValid || this.Conditions[orConditionIndex].Valid(keys)))) {
            orConditionIndex++;
        }
        return (!this.Not) ? anyValid : (!anyValid);
    }

    public void Load() {
        this.keyStaticString = this.Key;
        if (this.Conditions != null) {
            for (int i = 0; i < this.Conditions.Length; i++) {
                this.Conditions[i].Load();
            }
        }
    }
}
