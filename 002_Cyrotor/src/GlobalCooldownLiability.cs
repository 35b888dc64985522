/// <summary>
/// Whether a global cooldown is checked as usual, forcibly ignored or forcibly checked.
/// </summary>
public enum GlobalCooldownLiability
{
	Default,
	ForceIgnore,
	ForceCheck
}
