using UnityEngine;

/// <summary>
/// The world camera's fog effect: fog starts at <see cref="StartDistance"/> from the camera and thickens by
/// <see cref="GlobalDensity"/> towards <see cref="GlobalFogColor"/>. The ambience controller and the fog monitor
/// set these values; no image effect is drawn by the engine here.
/// </summary>
public class CyrotorGlobalFog : MonoBehaviour
{
	public float StartDistance;

	public float GlobalDensity = 1f;

	public Color GlobalFogColor = Color.grey;
}
