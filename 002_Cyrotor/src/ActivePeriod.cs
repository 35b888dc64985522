/*
 * Counts the rounds a single BattlePeriod has run for one owning context. The owner advances it
 * once per round with OnRoundStart and drops it once IsFinished is true.
 */
using System;

public class ActivePeriod
{
    public ActivePeriod(object context, BattlePeriod period, int startedRoundDurationValue = 0)
    {
        if (period == null)
        {
            throw new ArgumentNullException("period");
        }
        this.Context = context;
        this.Period = period;
        // The start value counts rounds already elapsed. BattleActionContext.AddPeriod passes 0,
        // so new periods begin with their full length remaining.
        this.CurrentRoundDuration = startedRoundDurationValue;
    }

    public object Context { get; private set; }
    public BattlePeriod Period { get; private set; }
    public int CurrentRoundDuration { get; private set; }

    public bool IsFinished
    {
        get
        {
            Cyrotor.Diagnostics.Assert(this.Period != null);
            // The period is finished once the elapsed count reaches the length. For example, a
            // RoundDuration of 3 becomes finished after the third OnRoundStart (0 → 1 → 2 → 3).
            return this.CurrentRoundDuration >= this.Period.RoundDuration;
        }
    }

    public int RemainingRound
    {
        get
        {
            Cyrotor.Diagnostics.Assert(this.Period != null);
            return this.Period.RoundDuration - this.CurrentRoundDuration;
        }
        set
        {
            Cyrotor.Diagnostics.Assert(this.Period != null);
            // The setter works back from the period length: setting 1 remaining on a 3-round
            // period sets CurrentRoundDuration to 2.
            this.CurrentRoundDuration = this.Period.RoundDuration - value;
        }
    }

    public void InterruptPeriod()
    {
        // Jumping to the full length makes IsFinished true at once, so the owner's next pass
        // removes the period.
        this.CurrentRoundDuration = this.Period.RoundDuration;
    }

    public void OnRoundStart()
    {
        this.CurrentRoundDuration += 1;
    }
}
