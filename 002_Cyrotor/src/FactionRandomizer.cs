/*
 * Builds the fixed pool of factions that randomizers draw from, filtering the faction database
 * once at construction; subclasses implement Next over the protected array and may override
 * AddRef.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class FactionRandomizer
{
	protected Faction[] factions;

	public abstract Faction Next();

	public FactionRandomizer(Session session)
	{
		IDatabase<Faction> database = Databases.GetDatabase<Faction>(true);
		List<Faction> availableFactions = database.Where((Faction faction) => faction.IsStandard && !faction.IsHidden && !faction.HasToBeRandomized).ToList();
		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();
		if (downloadableContentService != null)
		{
			bool result = false;
			// A faction is removed only when the check succeeds and reports false, so a check that
			// cannot be made leaves it in the pool.
			availableFactions.RemoveAll((Faction faction) => downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Faction, faction.Name, out result) && !result);
			availableFactions.RemoveAll((Faction faction) => faction.Affinity != null && downloadableContentService.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionAffinity, faction.Affinity, out result) && !result);
		}
		if (session != null)
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited.
			for (int index = availableFactions.Count - 1; index >= 0; index--)
			{
				Faction faction = availableFactions[index];
				if (Faction.IsOptionDefinitionConstrained(faction, session))
				{
					availableFactions.RemoveAt(index);
				}
			}
		}
		factions = availableFactions.ToArray();
	}

	/// <summary>
	/// Does nothing here; DeckedFactionRandomizer overrides it to pull a faction out of its deck.
	/// </summary>
	internal virtual void AddRef(Faction faction)
	{
	}
}
