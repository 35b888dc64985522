using Cyrotor;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Tree of key tests; a leaf checks one key, a node combines its children with AND or OR, and Not
/// inverts the result at any level.
/// </summary>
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
        // A node with no children is a leaf and tests only its own Key.
        if (this.Conditions == null || this.Conditions.Length == 0) {
            bool flag = keys.Contains(this.keyStaticString);
            return (!this.Not) ? flag : (!flag);
        }
        if (this.And) {
            bool flag2 = true;
            int num = 0;
            // Stops at the first child that fails; with no failure every child is evaluated and
            // the result is true.
            while (num < this.Conditions.Length && (flag2 = (flag2 && this.Conditions[num].Valid(keys)))) {
                num++;
            }
            return (!this.Not) ? flag2 : (!flag2);
        }
        bool flag3 = false;
        int num2 = 0;
        // Stops at the first child that passes.
        while (num2 < this.Conditions.Length && !(flag3 = (flag3 || this.Conditions[num2].Valid(keys)))) {
            num2++;
        }
        return (!this.Not) ? flag3 : (!flag3);
    }

    /// <summary>
    /// Caches the key of every node in the tree; Valid compares against these cached keys.
    /// </summary>
    public void Load() {
        this.keyStaticString = this.Key;
        if (this.Conditions != null) {
            for (int i = 0; i < this.Conditions.Length; i++) {
                this.Conditions[i].Load();
            }
        }
    }
}
