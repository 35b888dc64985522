/*
 * Evaluates string tokens against a per-object table of named values, and hands out reusable
 * contexts from a shared pool. A session struct takes a context from the pool when it is created.
 * When the session is disposed, it clears the context's registers and detaches its simulation
 * object, which marks the context free again. Evaluate first looks the whole token up in the
 * registers. It then walks each "$" escape sequence: functions are evaluated with this context,
 * variables are read from the registers, and results are spliced back into the text. Pool access
 * is serialized by locking the pool list itself.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    public class InterpreterContext : Cyrotor.Unity.AI.Decision.IDecisionMakerContext
    {
        public struct InterpreterSession : System.IDisposable
        {
            private InterpreterContext context;

            public InterpreterSession(SimulationObject simObject)
            {
                this.context = InterpreterContext.GetInterpreterContext(simObject);
            }

            public InterpreterContext Context
            {
                get
                {
                    return this.context;
                }
            }

            /// <summary>
            /// Disposing a default session, or disposing twice, does nothing because the context
            /// field is null; after disposal Context returns null.
            /// </summary>
            public void Dispose()
            {
                if (this.context != null)
                {
                    InterpreterContext.ResetInterpreterContext(this.Context);
                    this.context = null;
                }
            }
        }

        public System.Collections.Generic.Stack<object> Stack = new System.Collections.Generic.Stack<object>();

        private System.Collections.Generic.Dictionary<StaticString, object> registers = new System.Collections.Generic.Dictionary<StaticString, object>();

        public InterpreterContext(SimulationObject simulationObject)
        {
            this.SimulationObject = simulationObject;
        }

        private static System.Collections.Generic.List<InterpreterContext> simulationPathContexts = new System.Collections.Generic.List<InterpreterContext>();

        ~InterpreterContext()
        {
        }

        public SimulationObject SimulationObject { get; set; }

        /// <summary>
        /// Empties the registers only; Stack and SimulationObject are left as they are, so
        /// ResetInterpreterContext nulls the object itself.
        /// </summary>
        public void Clear()
        {
            this.registers.Clear();
        }

        public bool Contains(string key)
        {
            return this.registers.ContainsKey((StaticString)key);
        }

        /// <summary>
        /// A token that is itself a register name returns that value, which can be any object.
        /// Otherwise each escape sequence is resolved in turn. When one sequence spans the whole
        /// token, its result comes back as an object, or false if it is unresolved. A partial
        /// sequence with a result is replaced as text by result.ToString() everywhere in the token;
        /// an unresolved one is stepped over by moving start past it.
        /// </summary>
        public object Evaluate(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return token;
            }

            object registeredValue;
            if (this.registers.TryGetValue((StaticString)token, out registeredValue))
            {
                return registeredValue;
            }

            int start = 0;
            int end = 0;
            while (Interpreter.HasEscapeSequence(token, start))
            {
                object escapeSequence = this.FindEscapeSequence(token, ref start, ref end);
                object result = null;
                if (escapeSequence is Interpreter.Function)
                {
                    Interpreter.Function function = escapeSequence as Interpreter.Function;
                    result = function.Evaluate(this);
                }
                else if (escapeSequence is Interpreter.Variable)
                {
                    Interpreter.Variable variable = escapeSequence as Interpreter.Variable;
                    if (this.registers.ContainsKey((StaticString)variable.Key))
                    {
                        result = this.registers[(StaticString)variable.Key];
                    }
                }

                if (end >= token.Length && start == 0)
                {
                    if (result == null)
                    {
                        return false;
                    }

                    return result;
                }

                if (result != null)
                {
                    string sequence = token.Substring(start, end - start);
                    string replacement = result.ToString();
                    token = token.Replace(sequence, replacement);
                    // Resetting to 0 rescans the rewritten token from its start, because the
                    // replacement shifts every position after it.
                    end = 0;
                }

                start = end;
            }

            return token;
        }

        /// <summary>
        /// The default is used only when Evaluate gives null, which happens for a null token or a
        /// register holding null; an unresolved whole-token sequence gives false instead.
        /// </summary>
        public object Evaluate(string token, object defaultValue)
        {
            object value = this.Evaluate(token);
            if (value != null)
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the name is not registered; probe with Contains or use
        /// Evaluate instead.
        /// </summary>
        public object Get(string key)
        {
            return this.registers[(StaticString)key];
        }

        /// <summary>
        /// Adds or overwrites, so registering the same name twice keeps the last value.
        /// </summary>
        public void Register(string name, object value)
        {
            if (!this.registers.ContainsKey((StaticString)name))
            {
                this.registers.Add((StaticString)name, value);
            }
            else
            {
                this.registers[(StaticString)name] = value;
            }
        }

        /// <summary>
        /// Registers every value of this context in the other one (over the values it has under the same names).
        /// </summary>
        public void CopyRegistersTo(InterpreterContext other)
        {
            foreach (System.Collections.Generic.KeyValuePair<StaticString, object> register in this.registers)
            {
                other.registers[register.Key] = register.Value;
            }
        }

        public void Unregister(string name)
        {
            if (this.registers.ContainsKey((StaticString)name))
            {
                this.registers.Remove((StaticString)name);
            }
        }

        /// <summary>
        /// A pooled context counts as free while its SimulationObject is null. The first free one
        /// is reused; otherwise a new one is created and added. Contexts are never removed from the
        /// private pool.
        /// </summary>
        private static InterpreterContext GetInterpreterContext(SimulationObject simObject)
        {
            InterpreterContext context = null;
            lock (simulationPathContexts)
            {
                for (int index = 0; index < simulationPathContexts.Count; index++)
                {
                    if (simulationPathContexts[index].SimulationObject == null)
                    {
                        context = simulationPathContexts[index];
                        break;
                    }
                }

                if (context == null)
                {
                    context = new InterpreterContext(simObject);
                    simulationPathContexts.Add(context);
                }

                context.SimulationObject = simObject;
            }

            return context;
        }

        private static void ResetInterpreterContext(InterpreterContext context)
        {
            lock (simulationPathContexts)
            {
                context.Clear();
                context.SimulationObject = null;
            }
        }

        /// <summary>
        /// Moves start to the next "$" at or after start and lets Interpreter.ParseEscapeSequence
        /// advance end from there; Evaluate treats end as one past the sequence.
        /// </summary>
        private object FindEscapeSequence(string expression, ref int start, ref int end)
        {
            start = expression.IndexOf("$", start);
            end = start;
            return Interpreter.ParseEscapeSequence(expression, ref end);
        }
    }
}
