/// <summary>
/// Identifies a game screen, from Empire through Espionage to Menu.
/// </summary>
public enum GameScreenType
{
	Empire,
	CityList,
	Research,
	Academy,
	Quest,
	Military,
	Diplomacy,
	Marketplace,
	Espionage,
	Menu
}
