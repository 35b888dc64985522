/*
 * Indexes booster generator definitions by the booster they produce and answers which of them an
 * empire may build. Initialize fetches the constructible element database and registers the helper
 * as a service. Load then groups the database's generators into boosterGeneratorByBooster, so Load
 * must follow Initialize. Both queries walk those lists in load order and test each generator's
 * Prerequisite-flag prerequisites against the empire.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


public class ConstructibleElementAIHelper : AIHelper, IConstructibleElementAIHelper
{
    
    private IDatabase<ConstructibleElement> constructibleElementDatabase;

    /// <summary>
    /// Maps a booster name to every generator naming it, in database order; filled only by Load.
    /// </summary>
    private Dictionary<Cyrotor.StaticString, List<BoosterGeneratorDefinition>> boosterGeneratorByBooster = new Dictionary<Cyrotor.StaticString, List<BoosterGeneratorDefinition>>();

    private List<Cyrotor.StaticString> failureFlags = new List<Cyrotor.StaticString>();

    public BoosterGeneratorDefinition GetBoosterGenerator(Empire empire, Cyrotor.StaticString boosterDefinitionName)
    {
        // An unknown booster name, or a name whose generators all fail their prerequisites, yields
        // null; otherwise the earliest passing generator wins.
        if (this.boosterGeneratorByBooster.ContainsKey(boosterDefinitionName))
        {
            for (int i = 0; i < this.boosterGeneratorByBooster[boosterDefinitionName].Count; i++)
            {
                this.failureFlags.Clear();
                bool prerequisitesMet = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, this.boosterGeneratorByBooster[boosterDefinitionName][i], new string[]
                {
                    ConstructionFlags.Prerequisite
                });
                if (prerequisitesMet)
                {
                    return this.boosterGeneratorByBooster[boosterDefinitionName][i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Appends at most one generator per booster name, the first passing one, to the caller's list
    /// without clearing it; the list must be non-null.
    /// </summary>
    public void FillWithValidBoosterGenerator(Empire empire, ref List<BoosterGeneratorDefinition> list)
    {
        this.failureFlags.Clear();
        foreach (KeyValuePair<Cyrotor.StaticString, List<BoosterGeneratorDefinition>> keyValuePair in this.boosterGeneratorByBooster)
        {
            for (int i = 0; i < keyValuePair.Value.Count; i++)
            {
                bool prerequisitesMet = DepartmentOfTheTreasury.CheckConstructiblePrerequisites(empire, keyValuePair.Value[i], new string[]
                {
                    ConstructionFlags.Prerequisite
                });
                if (prerequisitesMet)
                {
                    list.Add(keyValuePair.Value[i]);
                    // The break moves on to the next booster as soon as one generator passes.
                    break;
                }
            }
        }
    }

    public override IEnumerator Initialize(IServiceContainer serviceContainer, Game game)
    {
        yield return base.Initialize(serviceContainer, game);
        constructibleElementDatabase = Databases.GetDatabase<ConstructibleElement>(false);
        serviceContainer.AddService<IConstructibleElementAIHelper>(this);
    }

    public override IEnumerator Load(Game game)
    {
        yield return base.Load(game);
        foreach (ConstructibleElement item in constructibleElementDatabase)
        {
            BoosterGeneratorDefinition generatorDefinition = item as BoosterGeneratorDefinition;
            // Elements that are not booster generators, or that name no booster, are left out of
            // the index.
            if (generatorDefinition != null && !Cyrotor.StaticString.IsNullOrEmpty(generatorDefinition.BoosterDefinitionName))
            {
                if (!this.boosterGeneratorByBooster.ContainsKey(generatorDefinition.BoosterDefinitionName))
                {
                    this.boosterGeneratorByBooster.Add(generatorDefinition.BoosterDefinitionName, new List<BoosterGeneratorDefinition>());
                }
                this.boosterGeneratorByBooster[generatorDefinition.BoosterDefinitionName].Add(generatorDefinition);
            }
        }
    }
}
