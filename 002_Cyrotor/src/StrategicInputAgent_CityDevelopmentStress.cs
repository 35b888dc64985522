/*
 * A strategic input that rises as the empire's cities have fewer of their improvements built. It
 * averages CountRatioOfBuiltCityImprovement from each city's AIData_City. Initialize resolves the
 * department and the AI data repository only when the empire is found.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.AI.Town;
using Cyrotor.Unity.Framework;

public class StrategicInputAgent_CityDevelopmentStress : StrategicInputAgent
{
    private IAIDataRepositoryAIHelper aiDataRepository;
    private DepartmentOfTheInterior departmentOfTheInterior;
    private Empire empire;

    public StrategicInputAgent_CityDevelopmentStress()
    {
    }

    public override void ComputeInitialValue()
    {
        base.ComputeInitialValue();
        // With no cities the result is 0, which also keeps the average below from dividing by
        // zero.
        if (this.departmentOfTheInterior.Cities.Count == 0)
        {
            this.InitialValue = 0.0f;
        }
        else
        {
            float totalBuiltRatio = 0.0f;
            for (int index = 0; index < this.departmentOfTheInterior.Cities.Count; ++index)
            {
                AIData_City aiData;
                // A city without AI data adds nothing but still counts in the divisor, which pulls
                // the average down.
                if (this.aiDataRepository.TryGetAIData<AIData_City>(this.departmentOfTheInterior.Cities[index].GUID, out aiData))
                    totalBuiltRatio += aiData.CountRatioOfBuiltCityImprovement;
            }
            float averageBuiltRatio = totalBuiltRatio / this.departmentOfTheInterior.Cities.Count;
            // Example: ratios of 0.5 and 1.0 average 0.75, giving 0.25.
            this.InitialValue = 1f - averageBuiltRatio;
        }
    }

    public override void Initialize(StrategicNetwork network, StrategicAgentDefinition agentDefinition)
    {
        base.Initialize(network, agentDefinition);
        this.empire = this.network.Entity.Empire;
        if (this.empire == null)
        {
            Diagnostics.LogError("Can't retrieve the empire.");
        }
        else
        {
            this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
            this.aiDataRepository = AIScheduler.Services.GetService<IAIDataRepositoryAIHelper>();
        }
    }
}
