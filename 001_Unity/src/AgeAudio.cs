/// <summary>
/// The GUI's audio: where its sounds are played.
/// </summary>
public static class AgeAudio
{
	private static readonly AgeAudioInterface ageAudioInterface = new AgeAudioInterface();

	public static AgeAudioInterface AgeAudioInterface
	{
		get { return AgeAudio.ageAudioInterface; }
	}
}
