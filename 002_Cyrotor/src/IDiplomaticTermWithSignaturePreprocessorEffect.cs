/// <summary>
/// Lets a term apply its signature preprocessor effects in one parameterless call.
/// </summary>
public interface IDiplomaticTermWithSignaturePreprocessorEffect
{
	// Methods
	void ApplySignaturePreprocessorEffects();
}
