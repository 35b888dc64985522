/// <summary>
/// Adds no members; it exposes the framework emitter under a global-namespace name.
/// </summary>
public class AudioEmitter : Cyrotor.Unity.Audio.AudioEmitter
{
}
