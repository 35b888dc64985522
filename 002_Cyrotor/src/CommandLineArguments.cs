/*
 * Declares the game's command line switches; the framework fills each property from the switch
 * named in its attribute.
 */
using Cyrotor.Unity.Framework;

public class CommandLineArguments : Cyrotor.Unity.Framework.CommandLineArguments
{
  public CommandLineArguments()
  {
  }

  /// <summary>
  /// Required means the switch takes a value, which here is parsed into a lobby id.
  /// </summary>
  [CommandLineArgument("+connect_lobby", CommandLineArgumentType.Required)]
  public ulong ConnectLobby { get; set; }

  /// <summary>
  /// NoValue switches are flags: if the switch is present, the property is set to true.
  /// </summary>
  [CommandLineArgument("--debug-network", CommandLineArgumentType.NoValue)]
  public bool DebugNetwork { get; set; }

  [CommandLineArgument("--enablemoddingtools", CommandLineArgumentType.NoValue)]
  public bool EnableModdingTools { get; set; }

  [CommandLineArgument("+load_game", CommandLineArgumentType.Required)]
  public string LoadGame { get; set; }

  /// <summary>
  /// The text covers three of the four properties; LoadGame is not printed.
  /// </summary>
  public override string ToString()
  {
    return string.Format("Command line arguments: ConnectLobby={0}, DebugNetwork={1}, EnableModdingTools={2}.", ConnectLobby, DebugNetwork, EnableModdingTools);
  }
}
