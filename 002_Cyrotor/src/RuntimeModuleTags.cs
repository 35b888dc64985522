/// <summary>
/// Tags fall into bands: base tags 0 to 6, content tags 4097 to 4113 after PublishableContent at
/// 4096, version tags 16385 to 16387 after PublishableVersion at 16384, and NonPublishable at
/// 32768. The enum is not marked as flags.
/// </summary>
public enum RuntimeModuleTags
{
	Publishable = 0,
	Standalone = 1,
	Conversion = 2,
	Extension = 3,
	Community = 4,
	UGC = 5,
	Workshop = 6,
	PublishableContent = 4096,
	AI = 4097,
	Art = 4098,
	Balance = 4099,
	Buildings = 4100,
	Gameplay = 4101,
	Heroes = 4102,
	Improvements = 4103,
	MajorFactions = 4104,
	Maps = 4105,
	MinorFactions = 4106,
	Multiplayer = 4107,
	Other = 4108,
	Quests = 4109,
	Resources = 4110,
	Technologies = 4111,
	Terrain = 4112,
	Units = 4113,
	PublishableVersion = 16384,
	Guardians = 16385,
	Shadows = 16386,
	Vanilla = 16387,
	NonPublishable = 32768
}
