/// <summary>
/// Lets a diplomatic term apply its effects through one parameterless call.
/// </summary>
public interface IDiplomaticTermManagement
{
	// Methods
	void ApplyEffects();
}
