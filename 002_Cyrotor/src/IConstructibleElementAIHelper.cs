using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.AI;
using Cyrotor.Unity.Runtime;

/// <summary>
/// AI service for booster generators available to an empire.
/// </summary>
public interface IConstructibleElementAIHelper : IService
{
    // Methods
    /// <summary>
    /// Returns the first generator of the named booster whose prerequisites the empire meets, or
    /// null.
    /// </summary>
    BoosterGeneratorDefinition GetBoosterGenerator(Empire empire, StaticString boosterDefinitionName);

    /// <summary>
    /// Takes the list by reference, so an implementation may replace the caller's list as well as
    /// fill it.
    /// </summary>
    void FillWithValidBoosterGenerator(Empire empire, ref List<BoosterGeneratorDefinition> list);
}
