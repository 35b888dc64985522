/*
 * Service that attaches, removes or randomly picks a personality per empire and returns it. It
 * also reads values by path for an empire, either as object for a runtime Type or through generic
 * overloads.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Runtime.InteropServices;

public interface IPersonalityAIHelper : IService
{
  void AddPersonality(Empire empire, StaticString personalityDefinitionReference);

  void AddRandomPersonality(Empire empire);

  Personality GetPersonality(Empire empire);

  object GetRegistryValue(Type valueType, Empire empire, string regitryPath, object defaultValue = null);

  T GetRegistryValue<T>(Empire empire, string regitryPath, [Optional] T defaultValue);

  T GetValue<T>(Empire empire, string path, T baseValue);

  void RemovePersonality(Empire empire, StaticString personalityDefinitionReference);
}
