/*
 * Deals factions like a shuffled deck: Next takes the last card, and an empty deck is refilled and
 * reshuffled from the full eligible list, so no faction repeats until all have been dealt.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;

public class DeckedFactionRandomizer : FactionRandomizer
{
	private List<Faction> deck = new List<Faction>();

	public DeckedFactionRandomizer(Session session)
		: base(session)
	{
		deck = factions.ToList().Randomize();
	}

	public override Faction Next()
	{
		if (deck.Count == 0)
		{
			deck = factions.ToList().Randomize();
		}
		int lastIndex = deck.Count - 1;
		Faction result = deck[lastIndex];
		deck.RemoveAt(lastIndex);
		return result;
	}

	internal override void AddRef(Faction faction)
	{
		// Drops every deck entry whose name matches, so that faction is not dealt again before the
		// next reshuffle.
		deck.RemoveAll((Faction item) => item.Name == faction.Name);
	}
}
