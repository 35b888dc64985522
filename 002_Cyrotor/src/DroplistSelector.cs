/// <summary>
/// Droplist selection criterion; Default aliases Weighted at zero, so TechnologyEraNumber is one.
/// </summary>
public enum DroplistSelector
{
	Weighted,
	Default = 0,
	TechnologyEraNumber,
	GlobalTechnologyEraNumber,
	GlobalQuestRank,
	NumberOfPastSeasons,
	NumberOfWinters,
	SeasonIntensityNumber
}
