using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Builds the pool of factions that may be dealt: standard, visible, not itself random, owned and
/// allowed by the session.
/// </summary>
public abstract class FactionRandomizer
{
	protected Faction[] factions;

	public abstract Faction Next();

	public FactionRandomizer(Session session)
	{
		IDatabase<Faction> database = Databases.GetDatabase<Faction>(true);
		List<Faction> list = database.Where((Faction faction) => faction.IsStandard && !faction.IsHidden && !faction.HasToBeRandomized).ToList();
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		if (service != null)
		{
			bool result = false;
			// A faction is dropped only when the restriction check succeeds and reports it not
			// allowed; a failed check keeps it.
			list.RemoveAll((Faction faction) => service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.Faction, faction.Name, out result) && !result);
			// Factions without an affinity skip the affinity restriction check.
			list.RemoveAll((Faction faction) => faction.Affinity != null && service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionAffinity, faction.Affinity, out result) && !result);
		}
		if (session != null)
		{
			// Walks backward so RemoveAt does not shift entries still to be visited.
			for (int num = list.Count - 1; num >= 0; num--)
			{
				Faction faction2 = list[num];
				if (Faction.IsOptionDefinitionConstrained(faction2, session))
				{
					list.RemoveAt(num);
				}
			}
		}
		factions = list.ToArray();
	}

	internal virtual void AddRef(Faction faction)
	{
	}
}
