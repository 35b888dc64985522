// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Light and
// RenderSettings: their values are kept and given back (nothing is lit here).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;

		public Color color { get; set; } = Color.white;

		public float intensity { get; set; } = 1f;

		public float range { get; set; } = 10f;

		public float spotAngle { get; set; } = 30f;

		public float bounceIntensity { get; set; } = 1f;

		public LightShadows shadows { get; set; }

		public float shadowStrength { get; set; } = 1f;

		public float shadowBias { get; set; } = 0.05f;

		public int cullingMask { get; set; } = -1;
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3,
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2,
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);

		public static float ambientIntensity { get; set; } = 1f;

		public static bool fog { get; set; }

		public static Color fogColor { get; set; } = Color.gray;

		public static float fogDensity { get; set; } = 0.01f;

		public static Material skybox { get; set; }
	}
}
