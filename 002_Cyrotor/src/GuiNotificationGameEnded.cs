/*
 * Defines the modal notification for the end of a game. LoadEvent reads per-empire results from
 * the session lobby data and accepts the event either when victory data is present or when the
 * active player's empire carries the eliminated tag. GetGuiElementName then picks a victory or
 * defeat element from the active player's own entry, and FormatDescription chooses between victory
 * and defeat text by scanning all entries. Both of these rely on EmpireInfo having been filled by
 * a successful LoadEvent.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using System.Collections.Generic;

using Event = Cyrotor.Unity.Event.Event;

public class GuiNotificationGameEnded : GuiNotification
{
    /// <summary>
    /// Maps each victory condition to the indices of the empires that list it. It is rebuilt on the
    /// victory path of LoadEvent and only cleared on the elimination path.
    /// </summary>
    Dictionary<VictoryCondition, List<int>> victoryConditions = new Dictionary<VictoryCondition, List<int>>();

    public GuiNotificationGameEnded()
    {
        // High priority and a forced autoshow make this notification pop up regardless of the
        // user's settings.
        base.Priority = GuiNotificationPriority.High;
        base.GuiNotificationPanelType = typeof(GameEndedModalPanel);

        this.autoshow = true;
    }

    public EmpireInfo[] EmpireInfo
    {
        get;
        set;
    }

    /// <summary>
    /// Returning false keeps the end-of-game panel from being dismissed.
    /// </summary>
    public override bool CanDismiss()
    {
        return false;
    }

    public override string FormatDescription(string baseFormat, IGuiService guiService)
    {
        bool hasVictory = false;
        // The victory text is used if any empire's first victory condition has the ReadOnlyVictory
        // category. Otherwise the defeat text is used, for example when every empire's list is
        // null or empty.
        for (int i = 0; i < this.EmpireInfo.Length; i++)
        {
            if (this.EmpireInfo[i].VictoryConditions != null && this.EmpireInfo[i].VictoryConditions.Length > 0 && this.EmpireInfo[i].VictoryConditions[0].Category == VictoryCondition.ReadOnlyVictory)
            {
                hasVictory = true;
            }
        }

        if (hasVictory)
        {
            return AgeLocalizer.Instance.LocalizeString("%NotificationGameEndedVictoryDescription");
        }
        else
        {
            return AgeLocalizer.Instance.LocalizeString("%NotificationGameEndedDefeatDescription");
        }
    }

    public override string GetGuiElementName()
    {
        Diagnostics.Assert(this.EmpireInfo != null);
        Diagnostics.Assert(this.EmpireInfo.Length > 0);
        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);
        Diagnostics.Assert(gameService.Game != null);

        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        // The active player's Empire.Index selects that player's entry. Example: index 2 with a
        // non-empty VictoryConditions array gives EventGameEnded.Name + "Victory". If the array is
        // empty or null, or there is no active player controller, the result falls back to the
        // "Defeat" suffix.
        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null)
        {
            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire != null);
            Diagnostics.Assert(playerControllerRepositoryService.ActivePlayerController.Empire.Index < this.EmpireInfo.Length);
            var empireInfo = this.EmpireInfo[playerControllerRepositoryService.ActivePlayerController.Empire.Index];
            if (empireInfo.VictoryConditions != null && empireInfo.VictoryConditions.Length > 0)
            {
                return EventGameEnded.Name + "Victory";
            }
        }

        return EventGameEnded.Name + "Defeat";
    }

    public override bool LoadEvent(Event notification)
    {
        if (notification is EventGameEnded)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();

            if (sessionService != null)
            {
                Diagnostics.Assert(sessionService.Session != null);
                // A non-empty value under the ReadOnlyVictory lobby key means the session recorded
                // a victory. An empty or missing value leads to the elimination check in the else
                // branch.
                string victory = sessionService.Session.GetLobbyData<string>(VictoryCondition.ReadOnlyVictory, null);
                if (!string.IsNullOrEmpty(victory))
                {
                    int numberOfMajorFactions = sessionService.Session.GetLobbyData<int>((StaticString)"NumberOfMajorFactions", 0);
                    // One entry per major faction, read by index from the session. A count of 0
                    // gives an empty array.
                    this.EmpireInfo = new EmpireInfo[numberOfMajorFactions];
                    for (int i = 0; i < numberOfMajorFactions; i++)
                    {
                        this.EmpireInfo[i] = global::EmpireInfo.Read(sessionService.Session, i);
                    }

                    // Example: if empires 0 and 2 both list condition X and empire 1 lists Y, the
                    // map becomes X to [0, 2] and Y to [1].
                    this.victoryConditions.Clear();
                    for (int i = 0; i < this.EmpireInfo.Length; i++)
                    {
                        for (int j = 0; j < this.EmpireInfo[i].VictoryConditions.Length; j++)
                        {
                            var category = this.EmpireInfo[i].VictoryConditions[j];
                            List<int> indices;
                            if (!this.victoryConditions.TryGetValue(category, out indices))
                            {
                                indices = new List<int>();
                                this.victoryConditions.Add(category, indices);
                            }

                            indices.Add(i);
                        }
                    }

                    return base.LoadEvent(notification);
                }
                else
                {
                    IGameService gameService = Services.GetService<IGameService>();
                    if (gameService != null && gameService.Game != null)
                    {
                        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
                        // Without victory data, the event is accepted only when the active
                        // player's empire has the eliminated tag. EmpireInfo is still filled, so
                        // the element name and description can be computed.
                        if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && playerControllerRepositoryService.ActivePlayerController.Empire.SimulationObject.Tags.Contains(Empire.TagEmpireEliminated))
                        {
                            int numberOfMajorFactions = sessionService.Session.GetLobbyData<int>((StaticString)"NumberOfMajorFactions", 0);
                            this.EmpireInfo = new EmpireInfo[numberOfMajorFactions];
                            for (int i = 0; i < numberOfMajorFactions; i++)
                            {
                                this.EmpireInfo[i] = global::EmpireInfo.Read(sessionService.Session, i);
                            }

                            this.victoryConditions.Clear();
                            return base.LoadEvent(notification);
                        }
                    }
                }

                // Reached when victory data is missing and the active player is not eliminated.
                // The event is rejected after logging.
                Diagnostics.LogError("Unable to read the 'Victory' lobby data.");
            }
        }

        return false;
    }
}
