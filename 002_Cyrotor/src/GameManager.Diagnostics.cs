using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cyrotor.Unity.Framework;

/// <summary>
/// The game's diagnostics: a dump of the game's state (its turn, the simulation of each empire and
/// the ancillaries that can be dumped) and its checksum, which the clients send the server at the
/// end of each turn; the server tells through the synchronization events whether they still play the
/// same game.
/// </summary>
public partial class GameManager : IGameDiagnosticsService, ISynchronizationService
{
	public event EventHandler<SynchronizationStateChangedArgs> SynchronizationStateChanged;

	/// <summary>
	/// The hexadecimal MD5 hash of the dump's bytes: equal states give equal checksums.
	/// </summary>
	public string ComputeChecksum()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				global::Game game = (global::Game)this.Game;
				writer.Write(game.Turn);
				foreach (Empire empire in game.Empires)
				{
					writer.Write(empire.SimulationObject.DumpAsBytes());
				}

				foreach (IDumpable dumpable in this.ancillaries.OfType<IDumpable>())
				{
					writer.Write(dumpable.DumpAsBytes());
				}
			}

			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(stream.ToArray())).Replace("-", string.Empty);
			}
		}
	}

	/// <summary>
	/// Writes the dump as text in "Dumps" in the user's folder, in a file named after the context and
	/// the turn.
	/// </summary>
	public string Dump(string context)
	{
		global::Game game = (global::Game)this.Game;
		StringBuilder content = new StringBuilder();
		content.AppendFormat("Turn {0}\r\n", game.Turn);
		foreach (Empire empire in game.Empires)
		{
			empire.SimulationObject.DumpAsText(content, string.Empty);
		}

		foreach (IDumpable dumpable in this.ancillaries.OfType<IDumpable>())
		{
			content.AppendFormat("[{0}]\r\n", dumpable.GetType().Name);
			dumpable.DumpAsText(content, "  ");
		}

		string directory = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.UserDirectory, "Dumps");
		Directory.CreateDirectory(directory);
		File.WriteAllText(System.IO.Path.Combine(directory, string.Format("{0} Turn {1}.txt", context, game.Turn)), content.ToString());
		return content.ToString();
	}

	public void NotifySynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		if (this.SynchronizationStateChanged != null)
		{
			this.SynchronizationStateChanged(sender, e);
		}
	}
}
