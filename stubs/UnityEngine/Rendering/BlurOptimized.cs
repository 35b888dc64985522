// Part of the engine stand-in (stubs/UnityEngine): stands in for the engine's standard assets image effect
// UnityStandardAssets.ImageEffects.BlurOptimized, of which the project uses the kinds of blur.
namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : UnityEngine.MonoBehaviour
	{
		public enum BlurType
		{
			StandardGauss = 0,
			SgxGauss = 1,
		}
	}
}
