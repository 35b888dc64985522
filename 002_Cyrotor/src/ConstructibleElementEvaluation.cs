/*
 * Supplies AI evaluation data for constructible elements: their AI parameters, their AI
 * prerequisites and the converters attached to a parameter name. Initialize loads the AI parameter
 * and converter databases, then builds aiParametersByElement once for every element in the
 * constructible element database; Release clears that cache. GetAIParameters serves unit designs
 * from a shared 'UnitDesign' datatable row and every other element from the cache, while
 * prerequisites come straight from the element's AIInfo. All three queries are iterators, so
 * argument checks and lookups run only when the caller starts enumerating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor;

public class ConstructibleElementEvaluation : AIHelper, IConstructibleElementEvaluationAIHelper
{
    
    private IDatabase<AIParameterConverter> aiParameterConverterDatabase;

    private IDatabase<AIParameterDatatableElement> aiParameterDatabase;

    /// <summary>
    /// Maps an element name to its parameter array. An element with no parameter source still gets
    /// an empty array, and the first element with a given name fixes its entry.
    /// </summary>
    private readonly Dictionary<Cyrotor.StaticString, IAIParameter<InterpreterContext>[]> aiParametersByElement = new Dictionary<Cyrotor.StaticString, IAIParameter<InterpreterContext>[]>();
    
    /// <summary>
    /// Yields nothing when the name has no converter entry or the entry has no ToAIParameters
    /// array.
    /// </summary>
    public IEnumerable<IAIParameterConverter<InterpreterContext>> GetAIParameterConverters(Cyrotor.StaticString aiParameterName)
    {
        Cyrotor.Diagnostics.Assert(this.aiParameterConverterDatabase != null);
        AIParameterConverter aiParameterConverter;
        if (!this.aiParameterConverterDatabase.TryGetValue(aiParameterName, out aiParameterConverter))
        {
            yield break;
        }
        Cyrotor.Diagnostics.Assert(aiParameterConverter != null);
        if (aiParameterConverter.ToAIParameters == null)
        {
            yield break;
        }
        for (int index = 0; index < aiParameterConverter.ToAIParameters.Length; index++)
        {
            yield return aiParameterConverter.ToAIParameters[index];
        }
        yield break;
    }

    public IEnumerable<IAIParameter<InterpreterContext>> GetAIParameters(ConstructibleElement element)
    {
        if (element == null)
        {
            throw new ArgumentNullException("element");
        }
        // Unit designs bypass the cache: every design gets the same parameters, rebuilt from the
        // datatable row keyed 'UnitDesign' on each enumeration, and a missing row throws.
        if (element is UnitDesign)
        {
            AIParameterDatatableElement aiElement = null;
            if (!this.aiParameterDatabase.TryGetValue("UnitDesign", out aiElement))
            {
                throw new ArgumentNullException("element");
            }
            for (int index = 0; index < aiElement.AIParameters.Length; index++)
            {
                AIParameterDefinition aiParameter = null;
                // An entry whose Value is not a float leaves aiParameter null, and that null is
                // still yielded, so callers get one item per datatable entry.
                if (aiElement.AIParameters[index].Value is float)
                {
                    aiParameter = new AIParameterDefinition
                    {
                        Name = aiElement.AIParameters[index].Name,
                        Value = ((float)aiElement.AIParameters[index].Value)
                    };
                }
                yield return aiParameter;
            }
            yield break;
        }
        Cyrotor.Diagnostics.Assert(this.aiParametersByElement != null);
        IAIParameter<InterpreterContext>[] aiParameters;
        // An element not found in the cache yields an empty sequence.
        if (this.aiParametersByElement.TryGetValue(element.Name, out aiParameters))
        {
            for (int index = 0; index < aiParameters.Length; index++)
            {
                yield return aiParameters[index];
            }
        }
        yield break;
    }

    public IEnumerable<IAIPrerequisite<InterpreterContext>> GetAIPrerequisites(ConstructibleElement constructibleElement)
    {
        if (constructibleElement == null)
        {
            throw new ArgumentNullException("constructibleElement");
        }
        // No AIInfo or no prerequisite array means an empty sequence, not an error.
        if (constructibleElement.AIInfo == null || constructibleElement.AIInfo.AIPrerequisites == null)
        {
            yield break;
        }
        for (int index = 0; index < constructibleElement.AIInfo.AIPrerequisites.Length; index++)
        {
            yield return constructibleElement.AIInfo.AIPrerequisites[index];
        }
        yield break;
    }
    
    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        serviceContainer.AddService<IConstructibleElementEvaluationAIHelper>(this);
        this.aiParameterDatabase = Databases.GetDatabase<AIParameterDatatableElement>(false);
        this.aiParameterConverterDatabase = Databases.GetDatabase<AIParameterConverter>(false);
        Cyrotor.Diagnostics.Assert(this.aiParametersByElement != null);
        // Clearing first makes a repeated Initialize rebuild every entry, since
        // InitializeAIEvaluableElement skips names that are already cached.
        this.aiParametersByElement.Clear();
        IDatabase<ConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
        Cyrotor.Diagnostics.Assert(constructibleElementDatabase != null);
        ConstructibleElement[] constructibleElements = constructibleElementDatabase.GetValues();
        // A null value array leaves the cache empty, so every element other than a unit design
        // then yields no parameters.
        if (constructibleElements != null)
        {
            for (int index = 0; index < constructibleElements.Length; index++)
            {
                ConstructibleElement constructibleElement = constructibleElements[index];
                Cyrotor.Diagnostics.Assert(constructibleElement != null);
                this.InitializeAIEvaluableElement(constructibleElement, constructibleElement.Descriptors);
            }
        }
        yield break;
    }

    public override void Release()
    {
        base.Release();
        // Only the cache is cleared; the database references stay until the next Initialize.
        this.aiParametersByElement.Clear();
    }

    private void InitializeAIEvaluableElement(ConstructibleElement constructibleElement, SimulationDescriptor[] simulationDescriptors)
    {
        if (constructibleElement == null)
        {
            throw new ArgumentNullException("constructibleElement");
        }
        Cyrotor.Diagnostics.Assert(constructibleElement.Name != null);
        Cyrotor.Diagnostics.Assert(this.aiParametersByElement != null);
        // For duplicate names, the entry built for the first element is kept.
        if (this.aiParametersByElement.ContainsKey(constructibleElement.Name))
        {
            return;
        }
        List<IAIParameter<InterpreterContext>> elementParameters = new List<IAIParameter<InterpreterContext>>();
        AIInfo aiInfo = constructibleElement.AIInfo;
        // Parameters declared on the element's AIInfo take precedence. The datatable row of the
        // same name is used only when AIInfo or its parameter array is missing.
        if (aiInfo != null && aiInfo.AIParameters != null)
        {
            elementParameters.AddRange(aiInfo.AIParameters.Cast<IAIParameter<InterpreterContext>>());
        }
        else if (this.aiParameterDatabase != null && this.aiParameterDatabase.ContainsKey(constructibleElement.Name))
        {
            AIParameterDatatableElement aiParameterDatatableElement = this.aiParameterDatabase.GetValue(constructibleElement.Name);
            // These two early returns cache nothing for the element, unlike an element that simply
            // has no parameter source.
            if (aiParameterDatatableElement == null)
            {
                Cyrotor.Diagnostics.LogWarning("Cannot retrieve ai parameters for constructible element '{0}'", new object[]
                {
                    constructibleElement.Name
                });
                return;
            }
            if (aiParameterDatatableElement.AIParameters == null)
            {
                Cyrotor.Diagnostics.LogWarning("There aren't any parameters in aiParameters '{0}'", new object[]
                {
                    constructibleElement.Name
                });
                return;
            }
            for (int i = 0; i < aiParameterDatatableElement.AIParameters.Length; i++)
            {
                AIParameterDatatableElement.AIParameter datatableParameter = aiParameterDatatableElement.AIParameters[i];
                Cyrotor.Diagnostics.Assert(datatableParameter != null);
                // Each datatable entry is turned into a parameter object through Instantiate,
                // whereas AIInfo parameters are cast and used as they are.
                elementParameters.Add(datatableParameter.Instantiate());
            }
        }
        this.aiParametersByElement.Add(constructibleElement.Name, elementParameters.ToArray());
    }
}
