/// <summary>
/// Several names share each of the values 0, 1 and 2, so ToString on one of those values may return
/// any of its aliases.
/// </summary>
public enum RuntimeModuleConfigurationState
{
	Undefined = -1,
	Green = 0,
	Yellow = 1,
	Red = 2,
	Valid = 0,
	Compatible = 1,
	RequiresWorkhopSubscription = 1,
	Error = 2,
	Invalid = 2
}
