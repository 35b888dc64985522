/*
 * Mutable record of a captured hero unit, its owning empire, the empire holding it, and whether a
 * spy noticed.
 */
using Cyrotor.Unity.Game;

public class CapturedHero
{
	public CapturedHero(Unit hero, Empire owner, Empire jailer, bool spyNoticed)
	{
		Hero = hero;
		OwnerEmpire = owner;
		JailerEmpire = jailer;
		SpyNoticed = spyNoticed;
	}

	public Unit Hero { get; set; }

	public Empire OwnerEmpire { get; set; }

	public Empire JailerEmpire { get; set; }

	public bool SpyNoticed { get; set; }
}
