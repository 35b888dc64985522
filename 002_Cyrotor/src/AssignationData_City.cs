/*
 * Sets a city's specialty needs from its population relative to the empire's most populous city.
 * That ratio splits need between Governor (1 - ratio) and Scientist (ratio). combatScore is fixed
 * at 0 here, so General and Commander get 0. Explorer also gets 0.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class AssignationData_City : AssignationData
{
    private City city = null;
    private DepartmentOfTheInterior departmentOfTheInterior = null;

    public AssignationData_City(City city)
        : base(city)
    {
        this.city = city;
        this.departmentOfTheInterior = city.Empire.GetAgency<DepartmentOfTheInterior>();
    }

    public override bool CheckValidity(Empire owner)
    {
        // Adds no check beyond the base repository and owner test.
        if (!base.CheckValidity(owner))
            return false;

        return true;
    }

    public override void ComputeSpecialtyNeed()
    {
        base.ComputeSpecialtyNeed();

        // Combat score
        float combatScore = 0f;

        // Pop score
        float popScore = 1f;
        // With one city popScore stays 1, so that city needs only a Scientist.
        if (this.departmentOfTheInterior.Cities.Count > 1)  // avoid 1.0 for the only city, giving subscience to governor all the time
        {
            // Get the city score compared to your total 
            float maxPop = 0;
            for (int i = 0; i < this.departmentOfTheInterior.Cities.Count; i++)
            {
                float pop = this.departmentOfTheInterior.Cities[i].GetPropertyValue(SimulationProperties.Population);
                if (maxPop < pop)
                    maxPop = pop;
            }
            // For example, population 6 against a largest city of 12 gives 0.5, so Governor and
            // Scientist both get 0.5; the largest city itself gets 1, so Governor 0.
            popScore = city.GetPropertyValue(SimulationProperties.Population) / maxPop;
        }

        // Set the need for specialties
        this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.Governor] = (1f - popScore) * (1f - combatScore);
        this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.Scientist] = popScore * (1f - combatScore);
        this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.General] = combatScore;
        this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.Commander] = combatScore;
        // Explorer has score of 0
        this.GarrisonSpecialtyNeed[(int)AIHeroAssignationType.Explorer] = 0f;
    }
}
