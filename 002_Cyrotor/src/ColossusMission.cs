/// <summary>
/// Records one colossus assignment: the colossus, its objective and target, and a fitness computed
/// as entity fitness times mission fitness, e.g. 0.5 × 0.8 = 0.4.
/// </summary>
public class ColossusMission
{
	public GameEntityGUID ColossusGuid { get; set; }

	public float ColossusMissionFitness { get; set; }

	public float EntityFitness { get; set; }

	public float Fitness
	{
		get
		{
			return this.EntityFitness * this.ColossusMissionFitness;
		}
	}

	public ColossusMission.MissionObjective Objective { get; set; }

	public GameEntityGUID TargetGuid { get; set; }

	public enum MissionObjective
	{
		ArmySupport,
		CityDefense,
		Harassing
	}
}
