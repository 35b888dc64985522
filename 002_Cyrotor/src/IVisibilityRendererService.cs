/*
 * Connects visibility data to its renderer. It answers per-patch and per-position queries for the
 * current player, keeps handlers keyed by world position, and takes paired add and remove calls
 * for marked hexes.
 */
using System;
using Cyrotor.Unity.Framework;

public interface IVisibilityRendererService : IService
{
	ulong GetLayerMaskWithCurrentPlayerView();

	/// <summary>
	/// Results come back through five ref bools instead of a return value, so the caller must
	/// supply a variable for each one and read them after the call.
	/// </summary>
	void PatchEploredByCurrentPlayer(int patchColumn, int patchRow, int fromDate, ref bool explored, ref bool explorationChanged, ref bool visibilityChanged, ref bool battleChanged, ref bool terrainTypeChanged);

	int GetCurrentRefreshDate();

	void PositionInfoForCurrentPlayer(WorldPosition position, ref bool explored, ref bool inBattleZone);

	void RegisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action);

	void UnregisterPatchVisibilityChangedEventHandler(WorldPosition position, Action action);

	void AddWinterProtection(WorldPosition position);

	void RemoveWinterProtection(WorldPosition position);

	void AddBattleZoneHex(WorldPosition position);

	void RemoveBattleZoneHex(WorldPosition position);

	void AddFidsEnhanceVisibilityHex(WorldPosition position);

	void RemoveFidsEnhanceVisibilityHex(WorldPosition position);

	void RequestRendererUpdate();
}
