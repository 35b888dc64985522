namespace Cyrotor.Unity.Audio
{
	using UnityEngine;

	/// <summary>
	/// Turns the engine's vectors into the audio engine's.
	/// </summary>
	public static class AudioVectorExtensions
	{
		public static FMOD.VECTOR ToFmodVector(this Vector3 vector)
		{
			FMOD.VECTOR result;
			result.x = vector.x;
			result.y = vector.y;
			result.z = vector.z;
			return result;
		}
	}
}
