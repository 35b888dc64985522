/// <summary>
/// Disconnected-client state that adds nothing to the shared SessionState behaviour.
/// </summary>
public class SessionState_ClientDisconnected : SessionState
{
    public SessionState_ClientDisconnected(Session session) : base(session)
    {
    }
}
