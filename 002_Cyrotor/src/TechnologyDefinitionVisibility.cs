/// <summary>
/// Visibility of a technology definition; Hidden is 0 and therefore the default.
/// </summary>
public enum TechnologyDefinitionVisibility
{
	Hidden,
	Visible,
	VisibleWhenUnlocked,
	BasedOnPrerequisites
}
