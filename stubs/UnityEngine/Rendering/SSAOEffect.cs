// Part of the engine stand-in (stubs/UnityEngine): stands in for the engine's standard assets image effect
// SSAOEffect (screen-space ambient occlusion on a camera): the sample count is kept and given back; nothing is
// drawn here.
public class SSAOEffect : UnityEngine.MonoBehaviour
{
	public SSAOEffect.SSAOSamples m_SampleCount = SSAOEffect.SSAOSamples.Medium;

	public enum SSAOSamples
	{
		Low = 0,
		Medium = 1,
		High = 2,
	}
}
