/// <summary>
/// What the visibility controller keeps for one entity with a line of sight between two
/// computations of the empires' vision; the entity only carries it.
/// </summary>
public class LineOfSightData
{
}
