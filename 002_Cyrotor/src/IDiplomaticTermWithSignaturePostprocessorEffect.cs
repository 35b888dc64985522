/// <summary>
/// Lets a term apply its signature postprocessor effects in one parameterless call.
/// </summary>
public interface IDiplomaticTermWithSignaturePostprocessorEffect
{
	// Methods
	void ApplySignaturePostprocessorEffects();
}
