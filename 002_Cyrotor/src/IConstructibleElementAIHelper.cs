using System.Collections.Generic;
using Cyrotor;

public interface IConstructibleElementAIHelper
{
    /// <summary>
    /// Returns the first generator of the named booster whose prerequisites the empire meets, or
    /// null.
    /// </summary>
    BoosterGeneratorDefinition GetBoosterGenerator(Empire empire, StaticString boosterDefinitionName);

    void FillWithValidBoosterGenerator(Empire empire, ref List<BoosterGeneratorDefinition> list);
}
