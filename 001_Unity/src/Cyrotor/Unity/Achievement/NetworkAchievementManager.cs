/*
 * Mirrors in memory the achievements and statistics that the achievement databases list, filled
 * from the network store by Load and written back through the abstract Network* members a subclass
 * supplies. An unlocked achievement goes to the store at once, while a statistic change only marks
 * the statistic until Commit sends each changed one and then commits the store. Only names that
 * the databases define are tracked: any other name is ignored by the setters and reads as false or
 * -1. The dictionaries start empty, so nothing counts until Load has run.
 */
namespace Cyrotor.Unity.Achievement
{
	using System.Collections;
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;

	/// <summary>
	/// Keeps the achievements and statistics that the databases define, read from and written to
	/// a network store through the abstract Network* members. Load reads them all; changes are kept
	/// here and sent by Commit. While disabled (no store), every change is ignored.
	/// </summary>
	public abstract class NetworkAchievementManager : Manager, IService, IAchievementService
	{
		/// <summary>
		/// Achievement name to unlocked state, as read from the store or set since.
		/// </summary>
		private readonly Dictionary<StaticString, bool> achievements = new Dictionary<StaticString, bool>();

		/// <summary>
		/// Statistics by name, each with its current value.
		/// </summary>
		private readonly Dictionary<StaticString, AchievementStatistic> statistics = new Dictionary<StaticString, AchievementStatistic>();

		/// <summary>
		/// Statistics changed since the last Commit or load; a set, so a statistic changed many
		/// times is written only once.
		/// </summary>
		private readonly HashSet<StaticString> changedStatistics = new HashSet<StaticString>();

		/// <summary>
		/// Passed as their int values to SetLastError.
		/// </summary>
		protected enum ErrorType
		{
			None = 0,
			Exception = -1,
		}

		public bool IsDisabled { get; protected set; }

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			// Registered only after the base services are bound.
			Services.AddService<IAchievementService>(this);
		}

		public void AddToStatistic(StaticString statisticName, float value)
		{
			AchievementStatistic statistic;
			// Undefined names and changes made while disabled are dropped and do not mark the
			// statistic.
			if (!this.IsDisabled && this.statistics.TryGetValue(statisticName, out statistic))
			{
				statistic.AddToStat(value);
				this.changedStatistics.Add(statisticName);
			}
		}

		/// <summary>
		/// Writes the changed statistics to the store, then commits the store.
		/// </summary>
		public void Commit()
		{
			if (this.IsDisabled)
			{
				return;
			}

			foreach (StaticString statisticName in this.changedStatistics)
			{
				// Names enter this set only for defined statistics, and LoadStatistics and
				// Releasing clear it together with the dictionary, so this lookup finds each one.
				AchievementStatistic statistic = this.statistics[statisticName];
				// Int statistics are written as integers and all others as floats; a failed write
				// is only logged.
				bool stored = statistic.Type == AchievementStatistic.StatisticType.Int ? this.SetNetworkStatisticInteger(statisticName, statistic.IntValue) : this.SetNetworkStatisticFloat(statisticName, statistic.FloatValue);
				if (!stored)
				{
					Diagnostics.LogWarning("The statistic '{0}' could not be stored.", statisticName);
				}
			}

			// Cleared even after a failed write, so that statistic is not sent again until it
			// changes again.
			this.changedStatistics.Clear();
			this.NetworkCommit();
		}

		public bool GetAchievement(StaticString achievementName)
		{
			bool achieved;
			// An undefined achievement reads as not unlocked.
			return this.achievements.TryGetValue(achievementName, out achieved) && achieved;
		}

		/// <summary>
		/// The statistic's value, or -1 for a statistic that is not defined.
		/// </summary>
		public float GetStatisticValue(StaticString statisticName)
		{
			AchievementStatistic statistic;
			if (this.statistics.TryGetValue(statisticName, out statistic))
			{
				return statistic.Value;
			}

			return -1f;
		}

		public void IncrementStatistic(StaticString statisticName)
		{
			AchievementStatistic statistic;
			if (!this.IsDisabled && this.statistics.TryGetValue(statisticName, out statistic))
			{
				statistic.Increment();
				this.changedStatistics.Add(statisticName);
			}
		}

		public virtual void Load()
		{
			this.LoadAchievements();
			this.LoadStatistics();
		}

		public void ResetStatistics()
		{
			if (this.IsDisabled)
			{
				return;
			}

			// The store is reset first, then both dictionaries are reloaded from it; this also
			// drops the changes that have not been committed yet.
			this.ResetNetworkStatistics();
			this.LoadAchievements();
			this.LoadStatistics();
		}

		/// <summary>
		/// Unlocks an achievement the databases define; an achievement unlocked stays unlocked.
		/// </summary>
		public void SetAchievement(StaticString achievementName)
		{
			bool achieved;
			// No network call is made while disabled, for an undefined achievement, or when the
			// achievement is already unlocked.
			if (this.IsDisabled || !this.achievements.TryGetValue(achievementName, out achieved) || achieved)
			{
				return;
			}

			this.achievements[achievementName] = true;
			this.SetNetworkAchievement((string)achievementName);
		}

		public void SetStatisticValue(StaticString statisticName, float value)
		{
			AchievementStatistic statistic;
			if (!this.IsDisabled && this.statistics.TryGetValue(statisticName, out statistic))
			{
				statistic.SetValue(value);
				this.changedStatistics.Add(statisticName);
			}
		}

		protected abstract bool GetNetworkAchievement(string achievementName);

		protected abstract float GetNetworkStatisticFloat(StaticString statisticName);

		protected abstract int GetNetworkStatisticInteger(StaticString statisticName);

		protected virtual void LoadAchievements()
		{
			this.achievements.Clear();
			// Without a database, no achievement is tracked.
			IDatabase<AchievementDefinition> database = Databases.GetDatabase<AchievementDefinition>(false);
			if (database == null)
			{
				return;
			}

			foreach (AchievementDefinition definition in database)
			{
				// The store is asked once for each defined achievement.
				this.achievements[definition.Name] = this.GetNetworkAchievement((string)definition.Name);
			}
		}

		protected virtual void LoadStatistics()
		{
			this.statistics.Clear();
			this.changedStatistics.Clear();
			IDatabase<AchievementStatisticDefinition> database = Databases.GetDatabase<AchievementStatisticDefinition>(false);
			if (database == null)
			{
				return;
			}

			foreach (AchievementStatisticDefinition definition in database)
			{
				// The value is read according to the statistic's type; an integer is widened to a
				// float.
				float value = definition.StatisticType == AchievementStatistic.StatisticType.Int ? this.GetNetworkStatisticInteger(definition.Name) : this.GetNetworkStatisticFloat(definition.Name);
				this.statistics[definition.Name] = new AchievementStatistic(definition, value);
			}
		}

		protected abstract void NetworkCommit();

		protected override void Releasing()
		{
			this.achievements.Clear();
			this.statistics.Clear();
			this.changedStatistics.Clear();
			// The state is cleared before the base release runs.
			base.Releasing();
		}

		protected abstract void ResetNetworkStatistics();

		protected abstract void SetNetworkAchievement(string achievementName);

		protected abstract bool SetNetworkStatisticFloat(StaticString statisticName, float value);

		protected abstract bool SetNetworkStatisticInteger(StaticString statisticName, int value);

		protected void SetLastError(ErrorType error)
		{
			// Passes the enum as its int value.
			this.SetLastError((int)error);
		}

		protected void SetLastError(ErrorType error, string message)
		{
			this.SetLastError((int)error, message);
		}
	}
}
