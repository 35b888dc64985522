/*
 * Handles manta raids with a Solitary commander whose missions all drive its forced army.
 * ChangeMantaMission cancels every current mission when the behavior or zone changes, stores the
 * new pair, then populates and promotes again. PopulateMission picks the first mission tagged with
 * the category name and the behavior name. RefreshMission refills the pool whenever it is empty.
 * The commander counts as finished once ForceArmyGUID is no longer valid.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;


/// <summary>
/// Handle manta raids
/// </summary>
public class AICommander_Manta : AICommander
{
    #region Fields
    /// <summary>
    /// Resolved in Initialize; IsMissionFinished relies on it, so Initialize must run first.
    /// </summary>
    private IAIDataRepositoryAIHelper aiDataRepository;
    #endregion

    public AICommander_Manta()
        : base(AICommanderMissionDefinition.AICommanderCategory.Solitary)
    {
    }

    public AILayer_Manta.MantaMission MantaBehavior { get; set; }

    public MantaZone MantaZone { get; set; }

    public void ChangeMantaMission(AILayer_Manta.MantaMission mantaBehavior, MantaZone mantaZone)
    {
        // The same behavior and zone is a no-op, so repeated calls don't cancel running missions.
        if (this.MantaBehavior == mantaBehavior && this.MantaZone == mantaZone)
            return;

        for (int i = this.Missions.Count - 1; i >= 0; i--)
        {
            this.CancelMission(this.Missions[i]);
        }

        // Stored after cancelling and before PopulateMission, so new missions are tagged with the
        // new behavior and read the new zone in Load.
        this.MantaBehavior = mantaBehavior;
        this.MantaZone = mantaZone;

        this.PopulateMission();
        this.PromoteMission();
    }

    public override float GetPriority(AICommanderMission mission)
    {
        // Every mission gets the fixed priority 2, whatever is passed in.
        return 2f;
    }

    public override void Initialize()
    {
        base.Initialize();

        this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
    }

    public override bool IsMissionFinished(bool forceStop)
    {
        // Check params
        if (!this.aiDataRepository.IsGUIDValid(ForceArmyGUID))
            return true;

        return false;
    }

    public override void RefreshMission()
    {
        base.RefreshMission();

        if (this.Missions.Count == 0)
        {
            this.PopulateMission();
            this.EvaluateMission();
            this.PromoteMission();
        }
    }

    public override void PopulateMission()
    {
        // Only fills an empty pool; with any mission present this does nothing.
        if (this.Missions.Count == 0)
        {
            // Size of the mission pool
            Tags tags = new Tags();

            tags.AddTag(this.Category.ToString());
            tags.AddTag(this.MantaBehavior.ToString());

            // The tags are, for example, "Solitary" plus the name of the current MantaBehavior
            // value.
            this.PopulationFirstMissionFromCategory(tags);
        }

    }
}
