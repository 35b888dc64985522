/*
 * Connects the achievement manager to Steam user stats. BindServices resets the request flags,
 * binds the Steam service, subscribes to its shutdown event and, when Steam is running, registers
 * a stats-received callback. Load fetches the stats interface once and requests the current stats.
 * When the callback fires, it marks the stats received, runs Load again and raises
 * OnLoadingFinished. After release or a Steam shutdown steamUserStats is null, so every get or set
 * returns a sentinel or does nothing.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;

namespace Cyrotor.Unity.Achievement
{
    public class SteamAchievementManager : NetworkAchievementManager
    {
        /// <summary>
        /// This stays null until the first Load finds Steam available, and Releasing and the
        /// shutdown handler set it back to null; every Steam call below checks it first.
        /// </summary>
        private SteamUserStats steamUserStats;

        private ISteamService steamService;
        public bool SteamStatsAndAchievementsReceived { get; private set; }
        public bool SteamStatsAndAchievementsRequested { get; private set; }

        /// <summary>
        /// Holds the registration made in InitializeSteamCallbacks so the shutdown handler can
        /// unbind it.
        /// </summary>
        private Callbacks SteamCallbacks { get; set; }

        public SteamAchievementManager()
        {

        }

        public delegate void LoadingFinishedHandler();

        /// <summary>
        /// Raised from the stats-received callback after Load has run with the received flag set.
        /// </summary>
        public event LoadingFinishedHandler OnLoadingFinished;

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            // Both flags start false on each bind, so the next Load makes a fresh request.
            this.SteamStatsAndAchievementsRequested = false;
            this.SteamStatsAndAchievementsReceived = false;

            SetLastError(ErrorType.None, "Waiting for service dependencies...");

            yield return this.BindService<ISteamService>(service => this.steamService = service);

            yield return InitializeSteam();

            yield return InitializeSteamCallbacks();
        }

        public double GetNetworkGlobalStatisticFloat(StaticString statisticName)
        {
            // Without a stats interface, -1.0 is returned as is. A failed Steam call only logs a
            // warning and returns whatever value holds at that point.
            double value = -1.0;

            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.GetGlobalStatF(statisticName, ref value))
                {
                    Diagnostics.LogWarning("Can't get global statistic (name: '{0}') from Steam.", statisticName);
                }
            }

            return value;
        }

        public long GetNetworkGlobalStatisticInteger(StaticString statisticName)
        {
            long value = -1;

            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.GetGlobalStat(statisticName, ref value))
                {
                    Diagnostics.LogWarning("Can't get global statistic (name: '{0}') from Steam.", statisticName);
                }
            }

            return value;
        }

        public override void Load()
        {
            // The request is made only once per bind; later calls go straight to base.Load.
            if (!this.SteamStatsAndAchievementsRequested)
            {
                this.steamUserStats = SteamAPI.SteamUserStats;
                if (this.steamUserStats == null)
                {
                    Diagnostics.LogWarning("Steam achievements are disabled in offline mode.");

                    // Without a stats interface the manager disables itself and base.Load does not
                    // run.
                    IsDisabled = true;

                    return;
                }
                this.steamUserStats.RequestCurrentStats();
                this.SteamStatsAndAchievementsRequested = true;
            }

            base.Load();
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override bool GetNetworkAchievement(string achievementName)
        {
            // Without Steam stats this returns false, so an achievement reads as not unlocked.
            bool value = false;

            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.GetAchievement(achievementName, ref value))
                {
                    Diagnostics.LogWarning("Can't get achievement (name: '" + achievementName + "') from Steam.");
                }
            }

            return value;
        }

        protected override float GetNetworkStatisticFloat(StaticString statisticName)
        {
            float value = -1.0f;

            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.GetStatF(statisticName, ref value))
                {
                    Diagnostics.LogWarning("Can't get statistic (name: '" + statisticName + "') from Steam.");
                }
            }

            return value;
        }

        protected override int GetNetworkStatisticInteger(StaticString statisticName)
        {
            int value = -1;

            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.GetStat(statisticName, ref value))
                {
                    Diagnostics.LogWarning("Can't get statistic (name: '" + statisticName + "') from Steam.");
                }
            }

            return value;
        }

        protected override void LoadAchievements()
        {
            // Base loading only happens once the callback has set the received flag; before that
            // the call only logs whether a request is pending or was never made.
            if (this.SteamStatsAndAchievementsReceived)
            {
                base.LoadAchievements();
            }
            else if (this.SteamStatsAndAchievementsRequested)
            {
                Diagnostics.Log("Waiting for Steam statistics and achievements reception callback...");
            }
            else
            {
                Diagnostics.LogWarning("Steam statistics and achievements haven't been requested yet.");
            }
        }

        protected override void LoadStatistics()
        {
            if (this.SteamStatsAndAchievementsReceived)
            {
                base.LoadStatistics();
            }
            else if (this.SteamStatsAndAchievementsRequested)
            {
                Diagnostics.Log("Waiting for Steam statistics and achievements reception callback...");
            }
            else
            {
                Diagnostics.LogWarning("Steam statistics and achievements haven't been requested yet.");
            }
        }

        protected override void NetworkCommit()
        {
            Diagnostics.Log("StoreStats");

            if (this.steamUserStats != null)
            {
                this.steamUserStats.StoreStats();
            }
        }

        protected override void Releasing()
        {
            // This is cleared before base.Releasing, so any network method here that is called
            // during it finds no stats interface.
            this.steamUserStats = null;

            base.Releasing();

            // Calling the handler with this as sender and null arguments unbinds the callbacks and
            // clears the static delegate without logging the shutdown message.
            SteamService_SteamShutdown(this, null);

            if (this.steamService != null)
            {
                Diagnostics.Log("Steam achievement manager has been released.");

                this.steamService.SteamShutdown -= SteamService_SteamShutdown;
            }
        }

        protected override void ResetNetworkStatistics()
        {
            if (this.steamUserStats != null)
            {
                this.steamUserStats.ResetAllStatistics(true);
            }
        }

        protected override void SetNetworkAchievement(string achievementName)
        {
            if (this.steamUserStats != null)
            {
                if (!this.steamUserStats.SetAchievement(achievementName))
                {
                    Diagnostics.LogWarning("Couldn't set achievement (name: '" + achievementName + "') to Steam.");
                }
            }
        }

        protected override bool SetNetworkStatisticFloat(StaticString statisticName, float value)
        {
            // A null or empty name returns false, as does a missing stats interface; otherwise the
            // method returns Steam's own success result.
            if (this.steamUserStats != null && !StaticString.IsNullOrEmpty(statisticName))
            {
                return this.steamUserStats.SetStatF(statisticName, value);
            }

            return false;
        }

        protected override bool SetNetworkStatisticInteger(StaticString statisticName, int value)
        {
            if (this.steamUserStats != null && !StaticString.IsNullOrEmpty(statisticName))
            {
                return this.steamUserStats.SetStat(statisticName, value);
            }

            return false;
        }

        private IEnumerator InitializeSteam()
        {
            // Needs steamService to have been set by the bind step that runs before this.
            this.steamService.SteamShutdown += SteamService_SteamShutdown;

            yield return null;
        }

        private IEnumerator InitializeSteamCallbacks()
        {
            // When Steam is not running no callback is registered, so the received flag is never
            // set and loading stays waiting.
            if (this.steamService != null && this.steamService.IsSteamRunning)
            {
                SetLastError(ErrorType.None, "Initializing the steam client callbacks...");

                this.SteamCallbacks = new Callbacks();

                // The delegate is kept in a static field, so it stays referenced until the
                // shutdown handler clears it.
                SteamClientCallbacks.UserStatsReceived = SteamClientCallbacks_UserStatsReceivedCallback;

                try
                {
                    this.SteamCallbacks.Bind(SteamAPI.SteamAPI_RegisterUserStatsReceivedDelegate(SteamClientCallbacks.UserStatsReceived, false));
                }
                catch (DllNotFoundException e)
                {
                    // Both failure paths record an exception error before rethrowing, so the bind
                    // fails with a visible error.
                    SetLastError(ErrorType.Exception, "Exception caught! check with the console log for details.");

                    throw e;
                }
                catch
                {
                    SetLastError(ErrorType.Exception);

                    throw;
                }
            }

            yield break;
        }

        private void SteamClientCallbacks_UserStatsReceivedCallback(ref UserStatsReceived message)
        {
            Diagnostics.Log("SteamClientCallbacks_UserStatsReceivedCallback");

            // The flag must be set before Load, because LoadAchievements and LoadStatistics only
            // forward to base loading once it is true.
            this.SteamStatsAndAchievementsReceived = true;

            this.Load();

            if (this.OnLoadingFinished != null)
            {
                this.OnLoadingFinished();
            }
        }

        private void SteamService_SteamShutdown(object sender, SteamShutdownEventArgs e)
        {
            if (this.SteamCallbacks != null)
            {
                this.SteamCallbacks.UnbindAll();
                this.SteamCallbacks = null;
            }

            SteamClientCallbacks.UserStatsReceived = null;

            // After this, getters return their sentinels and setters do nothing until BindServices
            // resets the request flag and a later Load fetches the interface again.
            this.steamUserStats = null;

            // The message is logged only for a real shutdown event, not for the call Releasing
            // makes to this handler.
            if (sender != this && e != null)
            {
                Diagnostics.Log("Achievements have been disabled due to a Steam shutdown.");
            }
        }

        private static class SteamClientCallbacks
        {
            public static UserStatsReceivedCallback UserStatsReceived;
        }
    }
}
