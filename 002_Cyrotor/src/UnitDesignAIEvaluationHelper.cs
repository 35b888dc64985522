/*
 * Serves AI parameter lookups for unit bodies and skills and caches resource availability for each
 * empire. Initialize registers the helper as IUnitDesignAIHelper and fetches the parameter and
 * converter databases. Load then builds one AIEmpireData slot and one availability cache per major
 * empire. GetAIParameters instantiates an element's parameters once and reuses them afterwards.
 * ComputeResourceAvailabilityByUnit fills its cache on demand and RunAIThread empties it each
 * pass, so each resource is computed at most once per empire per pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public class UnitDesignAIEvaluationHelper : AIHelper, IUnitDesignAIHelper, IAIEvaluationHelper<ConstructibleElement, InterpreterContext>, IService, ISimulationAIEvaluationHelper<ConstructibleElement> 
{
    private IDatabase<AIParameterConverter> aiParameterConverterDatabase;
    private IDatabase<AIParameterDatatableElement> aiParameterDatabase;
    /// <summary>
    /// Cache of instantiated parameters by element name; a name without parameters is stored as
    /// null, so its warning is logged only once.
    /// </summary>
    private Dictionary<StaticString, IAIParameter<InterpreterContext>[]> aiParametersByConstructibleName = new Dictionary<StaticString, IAIParameter<InterpreterContext>[]>();
    private AIEmpireData[] empireData;
    /// <summary>
    /// One dictionary per major empire, mapping a resource name to its availability; it is emptied
    /// at the start of every AI pass.
    /// </summary>
    private Dictionary<StaticString, float>[] resourceAvailibilityByEmpire;

    /// <summary>
    /// Yields nothing when no converter is registered for the name or the converter has no
    /// ToAIParameters array.
    /// </summary>
    public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(StaticString aiParameterName)
    {
        Diagnostics.Assert(this.aiParameterConverterDatabase != null);
        AIParameterConverter aiParameterConverter;
        if (this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter))
        {
            Diagnostics.Assert(aiParameterConverter != null);
            if (aiParameterConverter.ToAIParameters != null)
            {
                for (int i = 0; i < aiParameterConverter.ToAIParameters.Length; i++)
                {
                    yield return aiParameterConverter.ToAIParameters[i];
                }
            }
        }
        yield break;
    }
    
    public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(ConstructibleElement element)
    {
        // These methods are iterators, so this exception is raised on the first MoveNext, not when
        // the method is called.
        if (element == null)
        {
            throw new ArgumentNullException("element");
        }
        
        Diagnostics.Assert(element is UnitBodyDefinition || element is UnitSkill);
        Diagnostics.Assert(!StaticString.IsNullOrEmpty(element.Name));
        
        IAIParameter<InterpreterContext>[] items;
        // The first request for a name builds its parameter array; later requests return the same
        // instances.
        if (!this.aiParametersByConstructibleName.TryGetValue(element.Name, out items))
        {
            AIParameterDatatableElement aiParameterDatatableElement;
            if (this.aiParameterDatabase.TryGetValue(element.Name, out aiParameterDatatableElement))
            {
                Diagnostics.Assert(aiParameterDatatableElement != null);
                if (aiParameterDatatableElement.AIParameters != null)
                {
                    items = new IAIParameter<InterpreterContext>[aiParameterDatatableElement.AIParameters.Length];
                    for (int i = 0; i < aiParameterDatatableElement.AIParameters.Length; i++)
                    {
                        AIParameterDatatableElement.AIParameter parameterDefinition = aiParameterDatatableElement.AIParameters[i];
                        Diagnostics.Assert(parameterDefinition != null);
                        items[i] = parameterDefinition.Instantiate();
                    }
                }
                else
                {
                    Diagnostics.LogWarning("Constructible element named {0} has no AI Parameters.", new object[]
                    {
                        element.Name
                    });
                }
            }
            else
            {
                Diagnostics.LogWarning("Constructible element named {0} has no AI Parameters.", new object[]
                {
                    element.Name
                });
            }
            // Stored even when items is null, so a missing element is not looked up again; the key
            // cannot already exist because TryGetValue just failed.
            this.aiParametersByConstructibleName.Add(element.Name, items);
        }
        if (items != null)
        {
            for (int j = 0; j < items.Length; j++)
            {
                yield return items[j];
            }
        }
        yield break;
    }
    
    public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(ConstructibleElement constructibleElement)
    {
        // No prerequisites are produced for any element; only the null check runs, once
        // enumeration starts.
        if (constructibleElement == null)
        {
            throw new ArgumentNullException("constructibleElement");
        }
        yield break;
    }

    private float DecisionScoreTransferFunction(ConstructibleElement aiEvaluableElement, float score)
    {
        return score;
    }

    public float ComputeResourceAvailabilityByUnit(Empire empire, ResourceDefinition resourceDefinition)
    {
        // Example: two calls for the same empire and resource in one pass compute the value once;
        // after RunAIThread clears the cache, the next call recomputes it.
        if (!this.resourceAvailibilityByEmpire[empire.Index].ContainsKey(resourceDefinition.Name))
        {
            this.resourceAvailibilityByEmpire[empire.Index][resourceDefinition.Name] = empireData[empire.Index].ComputeResourceAvailabilityForUnit(resourceDefinition.Name);
        }
        return this.resourceAvailibilityByEmpire[empire.Index][resourceDefinition.Name];
    }

    public override void RunAIThread()
    {
        base.RunAIThread();
        this.UpdateResourceAvailabilityByUnit();
    }
    
    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        serviceContainer.AddService<IUnitDesignAIHelper>(this);
        // The lookup methods read both databases, so they depend on Initialize having run.
        aiParameterDatabase = Databases.GetDatabase<AIParameterDatatableElement>(false);
        aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
        // Only major empires get slots, so these arrays are shorter than game.Empires whenever
        // other empires exist.
        Empire[] full = System.Array.FindAll(game.Empires, (Empire empire) => empire is MajorEmpire);
        IAIEmpireDataAIHelper service = AIScheduler.Services.GetService<IAIEmpireDataAIHelper>();
        this.empireData = new AIEmpireData[full.Length];
        this.resourceAvailibilityByEmpire = new Dictionary<StaticString, float>[full.Length];
        for (int i = 0; i < full.Length; i++)
        {
            service.TryGet(i, out this.empireData[i]);
            this.resourceAvailibilityByEmpire[i] = new Dictionary<StaticString, float>();
        }
    }

    public override void Release()
    {
        base.Release();
    }

    private void UpdateResourceAvailabilityByUnit()
    {
        // Only clears the caches; ComputeResourceAvailabilityByUnit refills them lazily. Load must
        // already have run, because it creates this array.
        for (int i = 0; i < this.resourceAvailibilityByEmpire.Length; i++)
        {
            this.resourceAvailibilityByEmpire[i].Clear();
        }
    }
}
