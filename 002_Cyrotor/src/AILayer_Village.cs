using Cyrotor;

/// <summary>
/// The villages of a major empire's AI: an empire of the conversion trait converts the villages
/// it finds (with prestige) instead of pacifying them.
/// </summary>
public class AILayer_Village : AILayer
{
	/// <summary>
	/// The tag of the empires that convert villages.
	/// </summary>
	public static readonly StaticString TagConversionTrait = Village.TagConversionTrait;

	public AILayer_Village()
	{
	}
}
