namespace Cyrotor.Unity.Game
{
	/// <summary>
	/// Someone who plays an empire: the local player, a remote one, or the AI. The game's own
	/// controller sends their orders.
	/// </summary>
	public class PlayerController
	{
		public PlayerController()
		{
			this.PlayerID = StaticString.Empty;
		}

		public Empire Empire { get; set; }

		/// <summary>
		/// Who plays: empty until the controller is bound to a player, and nothing is sent before.
		/// </summary>
		public StaticString PlayerID { get; set; }

		public override string ToString()
		{
			return string.Format("{0} ({1})", this.PlayerID, this.Empire == null ? "no empire" : (string)this.Empire.Name);
		}
	}
}
