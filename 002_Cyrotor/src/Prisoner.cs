/*
 * Immutable prisoner record: all properties are set once by the constructor and have private
 * setters.
 */
using Cyrotor.Unity.Simulation;

public class Prisoner
{
	public Prisoner(GameEntityGUID unitGuid, int ownerEmpire, bool captureNoticed, SimulationObject prisonerSimulationObject)
	{
		UnitGuid = unitGuid;
		OwnerEmpireIndex = ownerEmpire;
		CaptureNoticed = captureNoticed;
		PrisonerSimulationObject = prisonerSimulationObject;
	}

	public GameEntityGUID UnitGuid { get; private set; }

	/// <summary>
	/// Stores the owner as an integer empire index, unlike CapturedHero, which holds Empire
	/// objects.
	/// </summary>
	public int OwnerEmpireIndex { get; private set; }

	public bool CaptureNoticed { get; private set; }

	public SimulationObject PrisonerSimulationObject { get; private set; }
}
