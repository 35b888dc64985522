/// <summary>
/// Lets an AI component switch its debug drawing on or off.
/// </summary>
public interface IAIDrawDebugger
{
	void DrawDebug(bool activate);
}
