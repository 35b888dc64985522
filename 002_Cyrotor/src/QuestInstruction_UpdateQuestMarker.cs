/*
 * Creates, retags or removes a quest marker bound to a game entity when executed, and carries its
 * settings through binary serialization. Execute looks the marker up by GUID in the quest
 * management service. If the marker exists, empty Tags remove it from both the quest service and
 * the entity repository, and non-empty Tags replace its tags. If it is missing and Tags are
 * non-empty, a new marker is built. Building one can add a simulation descriptor to the target and
 * mark the marker's position explored for the empire. Deserialize must read fields in exactly the
 * order Serialize writes them.
 */
using System;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class QuestInstruction_UpdateQuestMarker : QuestInstruction
{
	public QuestInstruction_UpdateQuestMarker()
	{
		// Starts with the default type, so a marker created without an explicit type name still
		// has one.
		MarkerTypeName = QuestMarker.DefaultMarkerTypeName;
		CanBeBypassOnDelay = false;
	}

    public GameEntityGUID BoundTargetGUID { get; set; }

    public GameEntityGUID MarkerGUID { get; set; }

    public Tags Tags { get; set; }

    public Empire Empire { get; set; }

    public bool IgnoreInteraction { get; set; }

    public bool RevealUnexploredLand { get; set; }

    public bool MarkerVisibleInFogOfWar { get; set; }

    public string MarkerTypeName { get; set; }

    public override void Deserialize(BinaryReader reader)
    {
        this.BoundTargetGUID = (GameEntityGUID)reader.ReadUInt64();
        this.MarkerGUID = (GameEntityGUID)reader.ReadUInt64();
        // Only the empire index is stored, and it is resolved back to the Empire object through
        // the running game.
        int empireIndex = reader.ReadInt32();

        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Diagnostics.Assert(gameService != null);

		// Single throws unless exactly one empire has the stored index, so deserializing needs a
		// loaded game whose empire indices match.
		this.Empire = (gameService.Game as Game).Empires.Single(delegate(Empire e) { return e.Index == empireIndex; });

        this.RevealUnexploredLand = reader.ReadBoolean();
        this.MarkerVisibleInFogOfWar = reader.ReadBoolean();

        this.Tags = new Tags();
        // Tags are stored as their string form and rebuilt by parsing that string into a fresh
        // Tags.
        this.Tags.ParseTags(reader.ReadString());
		MarkerTypeName = reader.ReadString();
		IgnoreInteraction = reader.ReadBoolean();
    }

	/// <summary>
	/// Execute this quest instruction
	/// </summary>
    public override bool Execute(Quest quest)
    {
        // An invalid target GUID fails the instruction before any service is fetched.
        if (!this.BoundTargetGUID.IsValid)
        {
            Diagnostics.LogError("Target guid is invalid in quest marker update instruction.");
            return false;
        }
        IGameService gameService = Services.GetService<IGameService>();
        // With no game service the method returns false without logging anything.
        if (gameService != null)
        {
            Game game = gameService.Game as Game;
            if (game == null)
            {
                Diagnostics.LogError("Game is invalid.");
                return false;
            }

            // Each required service is fetched in turn. A missing one logs an error and fails the
            // instruction.
            IGameEntityRepositoryService entities = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
            if (entities == null)
            {
                Diagnostics.LogError("Unable to retrieve the game entity repository service.");
                return false;
            }

            IQuestManagementService questService = gameService.Game.Services.GetService<IQuestManagementService>();
            if (questService == null)
            {
                Diagnostics.LogError("Unable to retrieve the quest management service.");
                return false;
            }

            IVisibilityService visibilityService = gameService.Game.Services.GetService<IVisibilityService>();
            if (visibilityService == null)
            {
                Diagnostics.LogError("Unable to retrieve the visibility service.");
                return false;
            }
            QuestMarker questMarker;
            // For an existing marker, only its tags are changed or it is removed. Its target, type
            // and fog-of-war settings stay as they were.
            if (questService.TryGetMarkerByGUID(this.MarkerGUID, out questMarker))
            {
				if (Tags.IsNullOrEmpty)
				{
					// unregister the quest marker
					entities.Unregister(questMarker);
					questService.Unregister(questMarker);
					questMarker = null;
				}
				else
				{
					questMarker.Tags = this.Tags;
				}
            }
			else if (!Tags.IsNullOrEmpty)
			{
				// An empty type name is replaced by the default on this instruction itself, and no
				// descriptor is added to the target.
				if (string.IsNullOrEmpty(MarkerTypeName))
				{
					// default marker type
					MarkerTypeName = QuestMarker.DefaultMarkerTypeName;
				}
				else
				{
					IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
					if (descriptorDatabase == null)
					{
						Diagnostics.LogError("Can't find descriptor database");
						return false;
					}
					
					IGameEntity gameEntity;
					if (!entities.TryGetValue(BoundTargetGUID, out gameEntity))
					{
						Diagnostics.LogError("Can't find target game entity");
						return false;
					}

					SimulationObjectWrapper targetObject = gameEntity as SimulationObjectWrapper;
					if (targetObject == null)
					{
						Diagnostics.LogError("Target entity is not a simulation object");
						return false;
					}

					// adding quest marker object to target, if needed
					SimulationDescriptor markerDescriptor = descriptorDatabase.GetValue(MarkerTypeName);
					if (markerDescriptor != null)
						targetObject.AddDescriptor(markerDescriptor);
				}

				// create a new quest marker
				questMarker = new QuestMarker
				{
					GUID = this.MarkerGUID,
					BoundTargetGUID = this.BoundTargetGUID,
					QuestGUID = quest.GUID,
					Tags = this.Tags,
					MarkerTypeName = this.MarkerTypeName,
					IgnoreInteraction = this.IgnoreInteraction
				};
				if (this.RevealUnexploredLand)
				{
                    // Exploration uses the new marker's WorldPosition for this instruction's
                    // Empire, followed by a visibility change notice for that empire.
                    visibilityService.SetWorldPositionAsExplored(questMarker.WorldPosition, this.Empire, 0);
					visibilityService.NotifyVisibilityHasChanged(this.Empire);
				}
				// The marker is registered with both services before its fog-of-war visibility is
				// set.
				questService.Register(questMarker);
				entities.Register(questMarker);
				questMarker.SetVisibilityInFogOfWar(this.MarkerVisibleInFogOfWar);   
            }
            return true;
        }
        return false;
    }

    public override void Serialize(BinaryWriter writer)
    {
        // This order defines the binary layout: target GUID, marker GUID, empire index, two flags,
        // tags string, type name and the interaction flag.
        writer.Write((ulong)this.BoundTargetGUID);
        writer.Write((ulong)this.MarkerGUID);
        writer.Write(this.Empire.Index);
        writer.Write(this.RevealUnexploredLand);
        writer.Write(this.MarkerVisibleInFogOfWar);
        writer.Write(this.Tags.ToString());
		writer.Write(MarkerTypeName);
		writer.Write(IgnoreInteraction);
    }
}
