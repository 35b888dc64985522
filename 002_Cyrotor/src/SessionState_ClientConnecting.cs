/*
 * Client-connecting state that adds only a log line on Begin to the base behaviour.
 */
using Cyrotor;

public class SessionState_ClientConnecting : SessionState
{
    public SessionState_ClientConnecting(Session session) : base(session)
    {
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);
        Diagnostics.Log("Connecting...");
    }
}
