// Part of the engine stand-in (stubs/UnityEngine): stands in for the engine's standard assets image effect
// DepthOfFieldScatter (depth of field on a camera): the focal length and blur quality are kept and given back;
// nothing is drawn here.
public class DepthOfFieldScatter : UnityEngine.MonoBehaviour
{
	public float focalLength = 10f;

	public DepthOfFieldScatter.BlurQuality blurQuality = DepthOfFieldScatter.BlurQuality.Medium;

	public enum BlurQuality
	{
		Low = 0,
		Medium = 1,
		High = 2,
	}
}
