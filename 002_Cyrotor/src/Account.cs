using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
public class Account {
    
    public Account(StaticString accountTag, float percent = 0f)
    {
        AccountTag = accountTag;
        CurrentProfitPercent = percent;
        this.PromisedAmount = 0f;
        this.EstimatedBalance = 0f;
        this.EstimatedNetOutcome = 0f;
        this.MaxAccount = -1f;
    }

    public StaticString AccountTag { get; set; }

    /// <summary>
    /// Account profit or % (each account has its own)
    /// </summary>
    public float CurrentProfitPercent { get; set; }

    /// <summary>
    /// The amount the account has (global property) At turn end and start of season
    /// </summary>
    public float EstimatedBalance { get; set; }

    /// <summary>
    /// The net outcome of the account [EstimatedBalance - PromisedAmount]
    /// </summary>
    public float EstimatedNetOutcome { get; set; }

    /// <summary>
    /// Estimated max balance for the account (used primarily for the military account)
    /// </summary>
    public float MaxAccount { get; set; }

    /// <summary>
    /// The amount promised on the account (outcome) on the current turn/season
    /// </summary>
    public float PromisedAmount { get; set; }

    /// <summary>
    /// The amount needed to satisfy the other accounts (for instance in winter)
    /// </summary>
    public float WantedAmount { get; set; }

    /// <summary>
    /// A defined (during tax) priority for the wanted amount of the account if different others
    /// </summary>
    public float WantedAmountPriority { get; set; }

    /// <summary>
    /// Return the available amount in this account [EstimatedBalance - PromisedAmount - BailiffPreventionSaving]
    /// </summary>
    public float GetAvailableAmount()
    {
        // Promises and the winter reserve both come off the balance, and the result is floored at
        // zero. Example: balance 100, promised 30, net outcome -10 outside winter gives a reserve
        // of 40 and 30 available.
        Single localModifier = this.EstimatedBalance - this.PromisedAmount - this.GetBailiffPreventionSaving();
        return Math.Max(0f, localModifier);
    }

    /// <summary>
    /// Return the available amount in this account [EstimatedBalance - BailiffPreventionSaving]
    /// </summary>
    public float GetAvailableAmountWithoutPromise()
    {
        Single localModifier = this.EstimatedBalance - this.GetBailiffPreventionSaving();
        return Math.Max(0f, localModifier);
    }

    /// <summary>
    /// Return the amount of cash required to prevent a bailiff in x turn. NetOutcome negative => return a value above 0  [-netoutcome * turns remaining before end of winter Or -netoutcome * 4]
    /// </summary>
    public float GetBailiffPreventionSaving()
    {
        // A net outcome of zero or more needs no reserve.
        if (EstimatedNetOutcome >= 0)
        {
            return 0;
        }

        // Four is both the floor on turns in winter and the number of turns of loss kept outside
        // winter.
        Single minTurns = 4;
        var endTurnService = Services.GetService<IEndTurnService>();
        var gameService = Services.GetService<IGameService>();
        if (gameService != null)
        {
            var seasonService = gameService.Game.Services.GetService<ISeasonService>();
            if (seasonService != null)
            {
                Season localSeason = seasonService.GetCurrentSeason();
                // In winter the result is the loss times the larger of four and the turns left until
                // the season's end turn.
                if (localSeason != null && localSeason.SeasonDefinition.SeasonType == Season.ReadOnlyWinter)
                {
                    var endTurn = seasonService.GetExactSeasonEndTurn(localSeason);
                    var remainingTurn = endTurn - endTurnService.Turn;
                    return -EstimatedNetOutcome * Math.Max(minTurns, remainingTurn);
                }
            }
        }
        // Used outside winter or when the game or season service is missing. Example: net outcome
        // -25 keeps 100.
        return -EstimatedNetOutcome * minTurns;
    }

}
