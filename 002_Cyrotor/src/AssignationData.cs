/*
 * Scores one garrison for hero assignment. Its need is held per specialty, in an array with one
 * slot per HeroAssignationTypeNames entry. Subclasses fill the slots in ComputeSpecialtyNeed.
 * ComputeHeroNeed then takes the largest slot as the garrison's overall need. ComputeHeroFitness
 * scores a hero against those slots. CheckValidity drops the target once the garrison leaves the
 * entity repository or changes owner.
 */
using System;
using System.Linq;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Framework;

public class AssignationData
{
    protected IGameEntityRepositoryService gameEntityRepositoryService;

    public AssignationData(IGarrison garrison)
    {
        this.Garrison = garrison;

        var gameService = Services.GetService<IGameService>();
        this.gameEntityRepositoryService = gameService.Game.Services.GetService<IGameEntityRepositoryService>();

        // Slot i must line up with slot i of a hero's CurrentSpecialtyFitness, as
        // ComputeHeroFitness multiplies them pairwise.
        this.GarrisonSpecialtyNeed = new float[AILayer_HeroAssignation.HeroAssignationTypeNames.Length];
    }

    public AIData_Unit CurrentHeroAIData { get; set; }

    /// <summary>
    /// Target of the assignation
    /// </summary>
    public IGarrison Garrison
    {
        get;
        set;
    }

    public float GarrisonHeroNeed
    {
        get;
        set;
    }

    public float[] GarrisonSpecialtyNeed
    {
        get;
        set;
    }

    public AIData_Unit WantedHeroAIData { get; set; }

    public virtual bool CheckValidity(Empire owner)
    {
        // A garrison no longer in the entity repository is invalid whatever its owner.
        if (!this.gameEntityRepositoryService.Contains(this.Garrison.GUID))
            return false;

        if (this.Garrison.Empire != owner)
            return false;

        return true;
    }

    public virtual float ComputeHeroFitness(AIData_Unit hero)
    {
        // Computes the hero's fit for this garrison.
        float fitness = 0f;

        // Stays -1 when no slot scores above 0, so fitness stays 0.
        int maxScoreIndex = -1;
        for (int index = 0; index < this.GarrisonSpecialtyNeed.Length; index++)
        {
            // For example, need 0.5 times hero fitness 0.8 gives 0.4; the strict > keeps the first
            // index on ties.
            float currentFitness = this.GarrisonSpecialtyNeed[index] * hero.HeroData.CurrentSpecialtyFitness[index];
            if (currentFitness > fitness)
            {
                fitness = currentFitness;
                maxScoreIndex = index;
            }
        }

        // bonus to want a hero that want a spec
        if (maxScoreIndex == hero.HeroData.ChosenSpecialty)
        {
            // Heroes want to stay on positions that favor their own specialty
            fitness = AILayer.Boost(fitness, hero.HeroData.WantMySpecialtyScore * 0.5f);
        }

        // Includes the AILayer.Boost bonus of half the hero's WantMySpecialtyScore, given only
        // when the best slot equals the hero's ChosenSpecialty.
        return fitness;
    }

    public virtual void ComputeHeroNeed()
    {
        // Starts from 0, so an array of needs {0.2, 0.7, 0} gives 0.7, and all-negative needs give
        // 0.
        this.GarrisonHeroNeed = 0;
        for (int i = 0; i < this.GarrisonSpecialtyNeed.Length; i++)
        {
            if (this.GarrisonHeroNeed < this.GarrisonSpecialtyNeed[i])
            {
                this.GarrisonHeroNeed = this.GarrisonSpecialtyNeed[i];
            }
        }
    }

    public virtual void ComputeSpecialtyNeed()
    {
        for (int i = 0; i < this.GarrisonSpecialtyNeed.Length; i++)
        {
            // Resets every slot to 0; overrides call this first, then set the slots they use.
            this.GarrisonSpecialtyNeed[i] = 0;
        }
    }
}
