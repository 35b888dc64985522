namespace Cyrotor.Unity.Simulation
{
	/// <summary>
	/// Which way an object forwards modifiers: ParentOnly objects pass none down to their children
	/// and compose nothing from them; ChildrenOnly objects pass none up to their parent, which
	/// ignores them.
	/// </summary>
	public enum ModifierForwardType
	{
		Both,
		ParentOnly,
		ChildrenOnly,
	}
}
