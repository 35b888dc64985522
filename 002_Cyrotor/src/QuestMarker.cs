using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// A mark a quest puts on a target of the map (a point of interest, an army...): it shows where
/// the quest leads, to the empires taking part in the quest. It stands where its target stands.
/// </summary>
public class QuestMarker : IGameEntityWithWorldPosition
{
	/// <summary>
	/// The marker type of a marker that adds no descriptor to its target.
	/// </summary>
	public static readonly string DefaultMarkerTypeName = "QuestMarkerDefault";

	public QuestMarker()
	{
		this.Tags = new Tags();
		this.MarkerTypeName = QuestMarker.DefaultMarkerTypeName;
	}

	/// <summary>
	/// The entity the marker is put on.
	/// </summary>
	public GameEntityGUID BoundTargetGUID { get; set; }

	public GameEntityGUID GUID { get; set; }

	/// <summary>
	/// Whether interacting with the target leaves the quest unconcerned.
	/// </summary>
	public bool IgnoreInteraction { get; set; }

	public string MarkerTypeName { get; set; }

	public GameEntityGUID QuestGUID { get; set; }

	public Tags Tags { get; set; }

	/// <summary>
	/// Whether the marker shows where its position is under the fog of war.
	/// </summary>
	public bool VisibleInFogOfWar { get; private set; }

	public WorldPosition WorldPosition
	{
		get
		{
			IGameService gameService = Services.GetService<IGameService>();
			if (gameService != null && gameService.Game != null)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();
				IGameEntity target;
				if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(this.BoundTargetGUID, out target))
				{
					IWorldPositionable worldPositionable = target as IWorldPositionable;
					if (worldPositionable != null)
					{
						return worldPositionable.WorldPosition;
					}
				}
			}
			return WorldPosition.Invalid;
		}
	}

	/// <summary>
	/// Whether the empire takes part in the marker's quest.
	/// </summary>
	public bool IsVisibleFor(Empire empire)
	{
		if (empire == null)
		{
			return false;
		}
		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null || gameService.Game == null)
		{
			return false;
		}
		IQuestRepositoryService questRepositoryService = gameService.Game.Services.GetService<IQuestRepositoryService>();
		Quest quest;
		return questRepositoryService != null && questRepositoryService.TryGetValue(this.QuestGUID, out quest) && (quest.EmpireBits & empire.Bits) != 0;
	}

	public void SetVisibilityInFogOfWar(bool visible)
	{
		this.VisibleInFogOfWar = visible;
	}
}
