using System.Collections.Generic;

/// <summary>
/// Provides battle effects, enumerated per level.
/// </summary>
public interface IBattleEffectProvider
{
	IEnumerable<BattleEffect> GetBattleEffectsPerLevel();
}
