/*
 * Plain record of one contender's state at a given phase and round, with one snapshot per unit.
 * LogWholeSnapshot renders only the GUID, phase and round, then each unit's own text.
 */
using System.Collections.Generic;

public class ContenderSnapShot
{
	public int Phase;
	public int Round;
	public GameEntityGUID ContenderGUID;
	public byte Group;
	public int EmpireIndex;
	public string LocalizedName;
	public bool IsPrivateers = false;
	public List<UnitSnapShot> UnitSnapShots;
	public List<GameEntityGUID> NewUndeadUnitGUIDs;

	public string LogWholeSnapshot()
	{
		string text = "ContenderSnapShot";
		text = text + "\nContenderGUID = " + this.ContenderGUID;
		text = text + "\nPhase = " + this.Phase;
		text = text + "\nRound = " + this.Round;

		// UnitSnapShots must have been set, since a null list throws here.
		for (int i = 0; i < this.UnitSnapShots.Count; i++)
		{
			text += this.UnitSnapShots[i].LogWholeSnapshot();
		}

		return text;
	}
}
