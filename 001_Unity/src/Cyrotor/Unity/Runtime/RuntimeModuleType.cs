namespace Cyrotor.Unity.Runtime
{
	/// <summary>
	/// A standalone module is a whole game (first in a configuration); a conversion changes it deeply
	/// (at most one, right after it); extensions add to it.
	/// </summary>
	public enum RuntimeModuleType
	{
		Standalone,
		Conversion,
		Extension,
	}
}
