using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Asks the host for a save; the parameterless form defaults to the initial game state with an empty
/// Title.
/// </summary>
public class GameClientDownloadGameMessage : GameClientMessage
{
	public GameClientDownloadGameMessage()
		: base(GameClientMessageID.DownloadGame)
	{
		this.RequestedSaveType = SaveType.InitialGameState;
		this.Title = "";
	}

	public GameClientDownloadGameMessage(SaveType requestedSaveType, string title = "")
		: base(GameClientMessageID.DownloadGame)
	{
		this.RequestedSaveType = requestedSaveType;
		this.Title = title;
	}

	// Properties

	public SaveType RequestedSaveType
	{
		get;
		set;
	}

	public string Title
	{
		get;
		set;
	}

	// Methods

	protected override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);

		writer.Write((byte)this.RequestedSaveType);
		// Title must not be null when packing; the parameterless constructor leaves it empty.
		writer.Write(this.Title);
	}

	protected override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);

		this.RequestedSaveType = (SaveType)reader.ReadByte();
		this.Title = reader.ReadString();
	}
}
