/// <summary>
/// The posts the AI gives a hero, one slot each in the needs of a garrison (AssignationData) and
/// in the fitness of a hero (HeroData); their names are AILayer_HeroAssignation.HeroAssignationTypeNames.
/// </summary>
public enum AIHeroAssignationType
{
	Governor,
	Scientist,
	General,
	Commander,
	Explorer
}
