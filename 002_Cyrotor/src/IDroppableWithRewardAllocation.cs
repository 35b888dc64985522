/// <summary>
/// Lets a droppable allocate its reward to an empire, with optional params arguments.
/// </summary>
public interface IDroppableWithRewardAllocation
{
	// Methods
	void AllocateRewardTo(Empire empire, params object[] parameters);
}
