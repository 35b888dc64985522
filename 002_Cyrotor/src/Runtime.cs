/// <summary>
/// Builds the runtime's state machine at construction, registering the bootstrapper as the initial
/// state and three more states; the public static fields hold writable port numbers, a mod
/// directory name and a version string.
/// </summary>
public class Runtime : Cyrotor.Unity.Runtime.Runtime
{
    public Runtime()
    {
        base.FiniteStateMachine.RegisterInitialState(new RuntimeState_Bootstrapper());
        base.FiniteStateMachine.RegisterState(new RuntimeState_DownloadableContent12Trailer());
        base.FiniteStateMachine.RegisterState(new RuntimeState_OutGame());
        base.FiniteStateMachine.RegisterState(new RuntimeState_Lobby());
    }

    public static ushort SteamPort = 8766;
    public static ushort GamePort = 27015;
    public static ushort QueryPort = 27016;
    public static string ModDir = "endlesslegend";
    public static string Version = "1.0.0.0";
}
