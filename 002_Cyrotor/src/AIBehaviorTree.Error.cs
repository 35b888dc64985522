public partial class AIBehaviorTree
{
	/// <summary>
	/// Failure codes a node leaves in ErrorCode; they share the values of
	/// AIArmyMission.AIArmyMissionErrorCode, which the army mission reads ErrorCode as.
	/// </summary>
	public static class Error
	{
		/// <summary>
		/// The army has too few action points left for the action.
		/// </summary>
		public const int NoMoreActionPoint = (int)AIArmyMission.AIArmyMissionErrorCode.NotEnoughActionPoint;

		/// <summary>
		/// The target list variable is not a list, or is empty: there is no target to pick.
		/// </summary>
		public const int InvalidTargetList = (int)AIArmyMission.AIArmyMissionErrorCode.NoTargetFound;
	}
}
