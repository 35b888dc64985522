namespace Cyrotor.Unity.Achievement
{
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// The player's achievements and the statistics they rest on, as stored by the network.
	/// </summary>
	public interface IAchievementService : IService
	{
		bool IsDisabled { get; }

		void AddToStatistic(StaticString statisticName, float value);

		void Commit();

		bool GetAchievement(StaticString achievementName);

		float GetStatisticValue(StaticString statisticName);

		void IncrementStatistic(StaticString statisticName);

		void Load();

		void ResetStatistics();

		void SetAchievement(StaticString achievementName);

		void SetStatisticValue(StaticString statisticName, float value);
	}
}
