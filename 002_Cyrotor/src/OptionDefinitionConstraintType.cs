/// <summary>
/// Kinds of option constraint: conditional, control, or conditional on downloadable content.
/// </summary>
public enum OptionDefinitionConstraintType
{
	Conditional,
	Control,
	DownloadableContentConditional
}
