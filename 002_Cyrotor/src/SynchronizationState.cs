/// <summary>
/// Unset, Rematch and Synchronized, followed by five mismatch states.
/// </summary>
public enum SynchronizationState
{
	Unset,
	Rematch,
	Synchronized,
	ChecksumMismatchCoolingOffPeriod,
	ChecksumMismatch,
	TurnMismatch,
	PlayerMismatch,
	MethodMismatch
}
