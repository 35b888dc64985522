/*
 * Defines victory conditions that are read from XML data tables. Each subclass decides its own
 * outcome in Evaluate from loose parameters. A condition can also carry alerts and a progress
 * description. Their expressions are compiled by the Interpreter as soon as the XML text is
 * assigned, and are run later against an InterpreterContext. The event-args class pairs a raised
 * condition with an empire and refuses null for either.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Xml.Serialization;
public abstract class VictoryCondition : DatatableElement {
    public abstract bool Evaluate(params object[] parameters);
    public VictoryCondition() {
        // NotifySelf defaults to true. XmlSerializer runs this constructor before it applies
        // attributes, so an explicit NotifySelf attribute in the data still overrides the default.
        this.NotifySelf = true;
    }
    public static readonly StaticString ReadOnlyDefeat = new StaticString("Defeat");
    public static readonly StaticString ReadOnlyVictory = new StaticString("Victory");
    public static readonly StaticString ReadOnlyCompetition = new StaticString("Competition");
    [XmlElement("Alert")]
    public VictoryCondition.Alert[] Alerts {
        get;
        set;
    }
    [XmlElement]
    public VictoryCondition.Progress Progression {
        get;
        set;
    }
    [XmlIgnore]
    public virtual StaticString Category {
        get;
        protected set;
    }
    [XmlIgnore]
    public string SubCategory {
        get;
        set;
    }
    [XmlAttribute]
    public bool NotifySelf {
        get;
        set;
    }
    /// <summary>
    /// Bridges the StaticString category to a plain string attribute that XmlSerializer can handle,
    /// converting by explicit cast in both directions.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory {
        get {
            return (string)this.Category;
        }
        set {
            this.Category = (StaticString)value;
        }
    }
    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory {
        get {
            return this.SubCategory;
        }
        set {
            this.SubCategory = value;
        }
    }
    public class Alert {
        /// <summary>
        /// Stays null until the expression text is assigned. While it is null, Evaluate returns
        /// false without calling the interpreter.
        /// </summary>
        private object[] compiledExpression;
        private string expression = string.Empty;
        public Alert() {
        }
        [XmlAttribute]
        public string ImagePath {
            get;
            set;
        }
        [XmlAttribute]
        public bool Repeat {
            get;
            set;
        }
        [XmlText]
        public string XmlSerializableInterperterExpression {
            get {
                return this.expression;
            }
            set {
                this.expression = value;
                // The expression is recompiled on every assignment, so the text and the compiled
                // form never drift apart.
                this.compiledExpression = Interpreter.InfixTransform(value);
            }
        }
        public bool Evaluate(InterpreterContext context) {
            if (this.compiledExpression == null) {
                return false;
            }
            object interpretedValue = Interpreter.Execute(this.compiledExpression, context);
            bool result;
            // Convert.ChangeType accepts any IConvertible result. For example, an integer 1
            // becomes true and 0 becomes false. A null result or a non-boolean string throws, and
            // that case falls through to false.
            try {
                result = (bool)System.Convert.ChangeType(interpretedValue, typeof(bool));
            } catch (Exception) {
                // An empty expression fails quietly. Only a non-empty expression is logged.
                if (!string.IsNullOrEmpty(this.expression)) {
                    Diagnostics.LogError("Expression does not evaluate to a boolean value (expression: '{0}').", new object[] {
                        this.expression
                    });
                }
                // A failed conversion is treated as a false alert rather than passed on as an
                // exception.
                result = false;
            }
            return result;
        }
    }
    public class Progress {
        public Progress() {
        }
        [XmlAttribute]
        public string Format {
            get;
            set;
        }
        [XmlAttribute]
        public string SortVariable {
            get;
            set;
        }
        [XmlElement("Var")]
        public VictoryCondition.Progress.Variable[] Vars {
            get;
            set;
        }
        public class Variable {
            private object[] compiledExpression;
            private string expression = string.Empty;
            public Variable() {
                // Name and Format start as empty strings, so a Var element without these
                // attributes yields empty strings instead of null.
                this.Name = string.Empty;
                this.Format = string.Empty;
            }
            [XmlAttribute]
            public string Name {
                get;
                set;
            }
            [XmlAttribute]
            public string Format {
                get;
                set;
            }
            [XmlText]
            public string XmlSerializableInterperterExpression {
                get {
                    return this.expression;
                }
                set {
                    this.expression = value;
                    this.compiledExpression = Interpreter.InfixTransform(value);
                }
            }
            /// <summary>
            /// Mirrors Alert.Evaluate, but the fallback is 0. An uncompiled expression, or a result
            /// that cannot convert to float, gives 0f. For example, an integer result of 3 becomes
            /// 3f, while the text "abc" is logged and yields 0f.
            /// </summary>
            public float Evaluate(InterpreterContext context) {
                if (this.compiledExpression == null) {
                    return 0f;
                }
                object interpretedValue = Interpreter.Execute(this.compiledExpression, context);
                float result;
                try {
                    result = (float)System.Convert.ChangeType(interpretedValue, typeof(float));
                } catch (Exception) {
                    if (!string.IsNullOrEmpty(this.expression)) {
                        Diagnostics.LogError("Expression does not evaluate to a float value (expression: '{0}').", new object[] {
                            this.expression
                        });
                    }
                    result = 0f;
                }
                return result;
            }
        }
    }
}
public class VictoryConditionRaisedEventArgs : EventArgs {

    /// <summary>
    /// Both arguments are checked here, so event handlers can read Empire and VictoryCondition
    /// without null checks.
    /// </summary>
    public VictoryConditionRaisedEventArgs(VictoryCondition victoryCondition, Empire empire) {
        if (victoryCondition == null) {
            throw new ArgumentNullException("victoryCondition");
        }
        if (empire == null) {
            throw new ArgumentNullException("empire");
        }
        this.Empire = empire;
        this.VictoryCondition = victoryCondition;
    }
    public Empire Empire {
        get;
        private set;
    }
    public VictoryCondition VictoryCondition {
        get;
        private set;
    }
}
