// Stand-in for the FMOD audio engine (namespace FMOD): a parameter of an event instance. It drives
// no sound; it keeps the value set on it and gives it back.
namespace FMOD
{
	/// <summary>
	/// A named parameter of an event instance.
	/// </summary>
	public class EventParameter
	{
		private float value;

		internal EventParameter(string name)
		{
			this.Name = name;
		}

		internal string Name { get; private set; }

		public RESULT getValue(ref float value)
		{
			value = this.value;
			return RESULT.OK;
		}

		public RESULT setValue(float value)
		{
			this.value = value;
			return RESULT.OK;
		}
	}
}
