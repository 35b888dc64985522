namespace Cyrotor.Unity.Event
{
	using Cyrotor.Unity.Game;

	/// <summary>
	/// An event that belongs to one empire: listeners of other empires may ignore it.
	/// </summary>
	public class GameEvent : Event
	{
		public GameEvent(Empire empire, StaticString eventName, params object[] parameters) : base(eventName, parameters)
		{
			this.Empire = empire;
		}

		public Empire Empire { get; private set; }
	}
}
