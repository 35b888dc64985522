/*
 * Service holding AI data per game entity GUID: RegisterAIDataType pairs an entity type with an AI
 * data type, and lookups by GUID return data untyped or as an AIData_GameEntity subtype, with Try
 * variants reporting success as a bool.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

public interface IAIDataRepositoryAIHelper : IService
{
	IEnumerable AIDataGameEntities { get; }

	AIData_GameEntity GetAIData(GameEntityGUID gameEntityGuid);

	T GetAIData<T>(GameEntityGUID gameEntityGuid) where T : AIData_GameEntity;

	bool IsGUIDValid(GameEntityGUID gameEntityGuid);

	void RegisterAIDataType(Type gameEntityType, Type aiDataType);

	bool TryGetAIData(GameEntityGUID gameEntityGuid, out AIData_GameEntity aiData);

	bool TryGetAIData<T>(GameEntityGUID gameEntityGuid, out T aiData) where T : AIData_GameEntity;
}
