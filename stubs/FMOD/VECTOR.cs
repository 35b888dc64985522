// Stand-in for the FMOD audio engine (namespace FMOD): its 3D vector.
namespace FMOD
{
	/// <summary>
	/// A position, velocity or direction in 3D space.
	/// </summary>
	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}
}
