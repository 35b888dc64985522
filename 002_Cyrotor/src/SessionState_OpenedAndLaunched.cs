/// <summary>
/// Marks a session state in which the launch has completed; it adds nothing beyond what the base
/// state does.
/// </summary>
public class SessionState_OpenedAndLaunched : SessionState
{
	public SessionState_OpenedAndLaunched(Session session)
		: base(session)
	{
	}
}
