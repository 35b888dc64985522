/*
 * Adds only a log line when the session's opening state begins.
 */
using Cyrotor;

public class SessionState_Opening : SessionState
{
	public SessionState_Opening(Session session)
		: base(session)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		Diagnostics.Log("The session is being opened...");
	}
}
