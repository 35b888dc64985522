/// <summary>
/// Adds a constraint flag and a per-empire pick test taking extra params arguments.
/// </summary>
public interface IDroppableWithConstraint
{
	// Properties
	bool Constrained { get; }

	// Methods
	bool CanBePicked(Empire empire, params object[] parameters);
}
