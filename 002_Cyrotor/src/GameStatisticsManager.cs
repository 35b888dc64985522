using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Starts a recording when a game is created and stops it when the game is releasing or released,
/// keeping the last one readable afterwards.
/// </summary>
[Diagnostics.Tag("Game")]
public class GameStatisticsManager : Manager, IGameStatisticsManagementService
{
    public GameStatisticsManager()
    {
    }

    /// <summary> Gets a value indicating whether this manager is actively recording game statistics. </summary>
    public bool IsRecording
    {
        get
        {
            if (this.ActiveGameStatisticsRecording != null)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary> Gets the last game statistics records made by this manager, or null if there is no record to query. </summary>
    public Snapshot Snapshot
    {
        get
        {
            if (this.ActiveGameStatisticsRecording != null)
            {
                return this.ActiveGameStatisticsRecording;
            }

            return this.PreviousGameStatisticsRecording;
        }
    }

    /// <summary> Takes a snapshot for the specified record. </summary>
    /// <param name="name"> The name to give to the snapshot. </param>
    /// <returns> The taken <see cref="Snapshot"/>. </returns>
    public Snapshot TakeSnapshot(string name)
    {
        // Outside a live game this logs and returns null instead of writing into the previous
        // recording.
        if (this.IsRecording == false)
        {
            Diagnostics.LogError("Game statistics manager is not recording at the moment.");
            return null;
        }

        Diagnostics.Assert(this.ActiveGameStatisticsRecording != null);
        return this.ActiveGameStatisticsRecording.TakeSnapshot(name);
    }

    /// <summary>
    /// Tries to read the score value
    /// </summary>
    /// <returns>The value of the score with the same name in last game turn</returns>
    public float TryReadLastTurnScore(Empire empire, string scoreDefinitionName)
    {
        // Assumes a recording exists. Before the first turn's snapshot there is no sub snapshot:
        // the score of the turn before the first reads as zero.
        Snapshot[] turnSnapshots = Snapshot.Snapshots ?? new Snapshot[0];

        // Turn names are assumed to match the count of sub snapshots: with 5 snapshots this looks
        // up "Turn #4".
        string turnName = string.Format("Turn #{0}", turnSnapshots.Length - 1);

        Snapshot turnSnapshot;
        // Stays 0 when the turn, the empire or the score entry is absent, so a missing score reads
        // as zero.
        float score = 0;
        if (Snapshot.TryGetSnapshot(turnName, out turnSnapshot))
        {
            Snapshot empireSnapshot;
            string empireName = "Empire#" + empire.Index;
            if (turnSnapshot.TryGetSnapshot(empireName, out empireSnapshot))
            {
                empireSnapshot.TryRead(scoreDefinitionName, out score);
            }
        }

        return score;
    }

    public GameStatisticsRecording ActiveGameStatisticsRecording { get; private set; }

    #region Services handling.

    protected IGameService GameService { get; private set; }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        if (this.LastError == Error.None)
        {
            this.SetLastError(Error.None, "Waiting for service dependencies...");
            // GameChange is subscribed only if the game service was actually bound.
            yield return this.BindService<IGameService>((service) => this.GameService = service);
        }
        if (this.GameService != null)
        {
            this.GameService.GameChange += this.GameService_GameChange;
        }
        // Registered even when binding failed, so consumers may find this service without game
        // change events.
        Services.AddService<IGameStatisticsManagementService>(this);
    }

    protected override void Releasing()
    {
        if (this.GameService != null)
        {
            this.GameService.GameChange -= this.GameService_GameChange;
            this.GameService = null;
        }

        base.Releasing();
    }

    private GameStatisticsRecording PreviousGameStatisticsRecording
    {
        get;
        set;
    }

    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameChangeAction.Created: this.Record(e.Game, GameStatisticsRecordingAction.Start); break;
            // Both Releasing and Released stop the recording; the second call is harmless because
            // it only moves a non-null active recording.
            case GameChangeAction.Releasing:
            case GameChangeAction.Released: this.Record(e.Game, GameStatisticsRecordingAction.Stop); break;
        }
    }

    private void Record(IGame game, GameStatisticsRecordingAction action)
    {
        switch (action)
        {
            // A newly created game replaces the live recording and keeps the old one as previous.
            case GameStatisticsRecordingAction.Start:
                {
                    // The previous recording should be cleared. It will not be extended when starting a new turn, since we are searching
                    // for differences within the same game session.
                    if (this.ActiveGameStatisticsRecording != null)
                    {
                        this.PreviousGameStatisticsRecording = this.ActiveGameStatisticsRecording;
                        this.ActiveGameStatisticsRecording = null;
                    }

                    // Create a new game statistics recording.
                    string name = string.Format("GameStatisticsRecording #{0}", DateTime.Now.ToString("yyyy\\'MM\\'dd @HHmm\\'ss\\'\\'"));
                    this.ActiveGameStatisticsRecording = new GameStatisticsRecording(name);
                    // Try to read the game archive.
                    IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
                    if (gameSerializationService != null)
                    {
                        // Only games loaded from an existing file can carry saved statistics; a
                        // fresh game keeps the empty recording.
                        if (gameSerializationService.GameSaveDescriptor != null && string.IsNullOrEmpty(gameSerializationService.GameSaveDescriptor.SourceFileName) == false && File.Exists(gameSerializationService.GameSaveDescriptor.SourceFileName) == true)
                        {
                            using (var archive = Archive.Open(gameSerializationService.GameSaveDescriptor.SourceFileName, ArchiveMode.Read))
                            {
                                MemoryStream stream;
                                // Archive entry paths use forward slashes, so the combined path is
                                // normalised before lookup.
                                string entryPath = System.IO.Path.Combine(Application.Name, "GameStatistics.xml").Replace('\\', '/');
                                if (archive.TryGet(entryPath, out stream) == true)
                                {
                                    using (XmlReader reader = XmlReader.Create(stream))
                                    {
                                        // Reading must mirror the writer below: manager element,
                                        // then Recordings, then exactly one recording.
                                        reader.Reader.ReadToDescendant(this.GetType().ToString());
                                        reader.ReadStartElement(this.GetType().ToString());
                                        reader.ReadStartElement("Recordings");
                                        GameStatisticsRecording gameStatisticsRecording = reader.ReadElementSerializable<GameStatisticsRecording>();
                                        // If deserialization yields nothing, the fresh empty
                                        // recording is kept.
                                        if (gameStatisticsRecording != null)
                                        {
                                            this.ActiveGameStatisticsRecording = gameStatisticsRecording;
                                        }
                                    }
                                }

                                archive.Close();
                            }
                        }

                        // Subscribed on every start and removed on stop, so each game saves its
                        // statistics at most once per save.
                        gameSerializationService.GameSaving += this.GameSerializationService_GameSaving;
                    }
                }
                break;

            case GameStatisticsRecordingAction.Stop:
                {
                    IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
                    if (gameSerializationService != null)
                    {
                        gameSerializationService.GameSaving -= this.GameSerializationService_GameSaving;
                    }

                    if (this.ActiveGameStatisticsRecording != null)
                    {
                        this.PreviousGameStatisticsRecording = this.ActiveGameStatisticsRecording;
                        this.ActiveGameStatisticsRecording = null;
                    }
                }
                break;
        }
    }


    /// <summary>
    /// Writes the live recording as GameStatistics.xml inside the save archive being written.
    /// </summary>
    private void GameSerializationService_GameSaving(object sender, GameSavingEventArgs e)
    {
        // If there are no active game statistics recording, return immediately.
        if (this.ActiveGameStatisticsRecording == null)
        {
            return;
        }

        // Create the stream containing the serialized records.
        var stream = new MemoryStream();
        using (XmlWriter writer = XmlWriter.Create(stream))
        {
            writer.Writer.WriteStartDocument();
            // The manager.
            writer.WriteStartElement(this.GetType().ToString());
            writer.WriteAttributeString("DateTime", DateTime.Now.ToString("U"));
            // The recordings.
            writer.WriteStartElement("Recordings");
            // Always one recording, matching the single ReadElementSerializable on load.
            writer.WriteAttributeString("Count", 1);
            IXmlSerializable xmlSerializable = this.ActiveGameStatisticsRecording;
            writer.WriteElementSerializable(ref xmlSerializable);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        // Insert the stream with all specified records in the game file archive.
        string entryPath = System.IO.Path.Combine(Application.Name, "GameStatistics.xml");
        // Stored uncompressed; the load path replaces backslashes, so either separator is found.
        e.Archive.Add(entryPath, stream, CompressionMethod.Store);
    }

    #endregion
}
