/// <summary>
/// The game's fog of war: what each empire sees, detects and has explored of the world, from the
/// lines of sight of its entities. An entity says through its accessibility level how others may
/// see it.
/// </summary>
public class VisibilityController
{
	/// <summary>
	/// How an entity shows to the other empires: Public entities are seen by every empire;
	/// StandardVisibilityIndependent ones by the empires whose vision covers their position;
	/// GlobalVisibilityIndependent ones (privateers) show, where seen, without the mark of their
	/// empire.
	/// </summary>
	public enum VisibilityAccessibility
	{
		Public,
		StandardVisibilityIndependent,
		GlobalVisibilityIndependent
	}
}
