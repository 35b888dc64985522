/// <summary>
/// A condition checked for a providing empire and a receiving empire.
/// </summary>
public interface IDiplomaticRelationPrerequisite
{
	// Methods
	bool Check(Empire empireWhichProvides, Empire empireWhichReceives);
}
