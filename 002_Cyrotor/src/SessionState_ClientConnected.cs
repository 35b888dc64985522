/// <summary>
/// Connected-client state that adds nothing to the shared SessionState behaviour.
/// </summary>
public class SessionState_ClientConnected : SessionState
{
    public SessionState_ClientConnected(Session session) : base(session)
    {
    }
}
