// Part of the engine stand-in (stubs/UnityEngine): stands in for the engine's standard assets image effect
// BloomAndLensFlares (bloom on a camera): its intensity, threshold and blur spread are kept and given back;
// nothing is drawn here.
public class BloomAndLensFlares : UnityEngine.MonoBehaviour
{
	public float bloomIntensity = 1f;

	public float bloomThreshhold = 0.5f;

	public float sepBlurSpread = 1.5f;
}
