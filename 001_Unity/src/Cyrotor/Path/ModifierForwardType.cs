namespace Cyrotor.Path
{
	/// <summary>
	/// Which way an object forwards modifiers: ParentOnly objects pass none down to their children
	/// and compose nothing from them; ChildrenOnly objects pass none up to their parent, which
	/// ignores them. ReverseForward objects (a temporary unit previewed under an empire) only take
	/// what their parent passes down; Disabled objects (a temporary garrison) forward nothing.
	/// </summary>
	public enum ModifierForwardType
	{
		Both,
		ParentOnly,
		ChildrenOnly,
		ReverseForward,
		Disabled,
	}
}
