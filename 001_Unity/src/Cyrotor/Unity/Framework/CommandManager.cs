/*
 * Keeps a name-to-command table and runs commands typed as text. BindServices builds the tokenizer
 * regex and publishes the manager as the command service, so Execute(string) needs it to have run
 * first. A command line is split into tokens. The first token picks a descriptor from the table,
 * and the whole token array is passed to that descriptor's function. A non-empty returned string
 * is raised through the Output event. Names and aliases are stored both as given and in lower
 * case, with the extra entries flagged as aliases so Commands lists each command once.
 */
namespace Cyrotor.Unity.Framework
{
    using Cyrotor;
    using Cyrotor.Unity.Event;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    [Diagnostics.TagAttribute("Command")]
    public class CommandManager : Manager, ICommandService, IService
    {
        /// <summary>
        /// When false, Execute retries a failed exact lookup with the first token lower-cased,
        /// which hits the lower-case entries that registration adds.
        /// </summary>
        public bool MatchCase = true;
        private Regex parser;
        /// <summary>
        /// Maps each name, alias and lower-cased copy to a descriptor, so several keys can share
        /// one Command and function.
        /// </summary>
        private Dictionary<string, CommandDescriptor> commands = new Dictionary<string, CommandDescriptor>();

        public event System.EventHandler<CommandOutputEventArgs> Output;
        
        /// <summary>
        /// Skips descriptors flagged as aliases, so lower-case copies and registered aliases don't
        /// yield the same command twice; order follows the dictionary.
        /// </summary>
        public IEnumerable<Command> Commands
        {
            get
            {
                foreach (KeyValuePair<string, CommandDescriptor> command in commands)
                {
                    CommandDescriptor descriptor = command.Value;
                    if (!descriptor.Alias)
                    {
                        yield return descriptor.Command;
                    }
                }
            }
        }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            // Matches either a double-quoted run (quotes included, no inner quotes) or a run of
            // non-whitespace characters.
            this.parser = new Regex(@"""[^""]*""|\S+");

            // provider
            Services.AddService<ICommandService>(this);
        }

        public bool Execute(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {
                return false;
            }

            MatchCollection matches = this.parser.Matches(commandLine);

            // Example: say "hello world" now gives the tokens say, "hello world" and now; the
            // quote pair is then stripped, leaving hello world as one parameter.
            string[] parameters = (from match in matches.Cast<Match>()
                                   select match.Value into match
                                   select (match.Length >= 2 && match.StartsWith("\"") && match.EndsWith("\"")) ? match.Substring(1, match.Length - 2) : match).ToArray<string>();

            return this.Execute(parameters);
        }

        /// <summary>
        /// Returns true only when a command was found and its function returned non-null. An
        /// unknown name, a null result, a thrown exception or an empty array all give false.
        /// </summary>
        public bool Execute(params string[] commandLineArgs)
        {
            if (commandLineArgs == null)
            {
                throw new System.ArgumentNullException("commandLineArgs");
            }

            if (commandLineArgs.Length > 0)
            {
                CommandDescriptor descriptor = null;

                // An exact match is tried first whatever MatchCase says. A command registered as
                // Help is stored under Help and help; with MatchCase true, HELP fails, while with
                // it false HELP is lowered to help and found.
                if (!this.commands.TryGetValue(commandLineArgs[0], out descriptor))
                {
                    if (!this.MatchCase)
                    {
                        string loweredArg = commandLineArgs[0].ToLowerInvariant();
                        if (loweredArg != commandLineArgs[0])
                        {
                            this.commands.TryGetValue(loweredArg, out descriptor);
                        }
                    }
                }

                if (descriptor != null)
                {
                    try
                    {
                        // The function receives the full token array, so its own name sits at
                        // index 0 and arguments start at index 1.
                        string output = descriptor.Function(commandLineArgs);
                        if (output != null)
                        {
                            // An empty string counts as success but raises no Output event.
                            if (output.Length > 0)
                            {
                                this.OnOutput(new CommandOutputEventArgs(descriptor.Command, output));
                            }
                            return true;
                        }
                    }
                    catch (System.Exception exception)
                    {
                        // Exceptions from the command are logged rather than rethrown, and the
                        // call falls through to return false.
                        Diagnostics.LogError("Exception caught while executing command (name: '{0}'): {1}", new object[] { descriptor.Command.Name, exception });
                    }

                }
            }
            return false;

        }

        public bool RegisterAliasForCommand(string commandName, string commandAlias)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                Diagnostics.LogError("Wont register alias for a command with null or empty name.");
                return false;
            }

            if (string.IsNullOrEmpty(commandAlias))
            {
                Diagnostics.LogError("Wont register a null or empty alias.");
                return false;
            }

            if (!commands.ContainsKey(commandName))
            {
                Diagnostics.LogError("Wont register alias because there is no command named (name: '{0}').", new object[] { commandName });
                return false;
            }

            // Checking the lower-cased alias too stops an alias from colliding with the lower-case
            // copy of an existing name or alias.
            if (commands.ContainsKey(commandAlias) || commands.ContainsKey(commandAlias.ToLowerInvariant()))
            {
                Diagnostics.LogError("Wont register alias because there is already a command having the same name (name: '{0}').", new object[] { commandAlias });
                return false;
            }

            CommandDescriptor descriptor = commands[commandName];
            // The alias reuses the target's Command and function and is flagged as an alias, so
            // Commands doesn't list it.
            commands.Add(commandAlias, new CommandDescriptor(descriptor.Command, descriptor.Function, true));

            string loweredAlias = commandAlias.ToLowerInvariant();
            if (loweredAlias != commandAlias)
            {
                commands.Add(loweredAlias, new CommandDescriptor(descriptor.Command, descriptor.Function, true));
            }

            return true;
        }

        public bool RegisterCommand(Command command, System.Func<string[], string> function)
        {
            if (string.IsNullOrEmpty(command.Name))
            {
                Diagnostics.LogError("Wont register command with null or empty  name.");
                return false;
            }

            // Rejecting when the lower-cased name is already a key keeps names that differ only by
            // case, such as Foo and FOO, from both registering.
            if (commands.ContainsKey(command.Name) || commands.ContainsKey(command.Name.ToLowerInvariant()))
            {
                Diagnostics.LogError("Wont register command because there is already one having the same name (name: '{0}').", new object[] { command.Name });
                return false;
            }

            if (function == null)
            {
                Diagnostics.LogError("Wont register command because action delegate is null.");
                return false;
            }

            // The entry under the exact name is the only one not flagged as an alias; a lower-case
            // copy is added only when the name has upper-case letters.
            commands.Add(command.Name, new CommandDescriptor(command, function));
            
            string loweredName = command.Name.ToLowerInvariant();
            if (loweredName != command.Name)
            {
                commands.Add(loweredName, new CommandDescriptor(command, function, true));
            }

            return true;
        }

        public void UnregisterCommand(string commandName)
        {
            // Only the given key and its lower-case copy are removed; aliases registered for the
            // command stay in the table, and a missing key is a no-op.
            commands.Remove(commandName);

            string loweredName = commandName.ToLowerInvariant();
            if (loweredName != commandName)
            {
                commands.Remove(loweredName);
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected virtual void OnOutput(CommandOutputEventArgs e)
        {
            // The null check skips raising when no handler is subscribed.
            if (this.Output != null)
            {
                this.Output(this, e);
            }
        }
    }
}
