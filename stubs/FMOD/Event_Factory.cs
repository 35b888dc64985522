// Stand-in for the FMOD audio engine (namespace FMOD): the factory of the event system.
namespace FMOD
{
	/// <summary>
	/// Creates the event system.
	/// </summary>
	public static class Event_Factory
	{
		public static RESULT EventSystem_Create(ref EventSystem eventSystem)
		{
			eventSystem = new EventSystem();
			return RESULT.OK;
		}
	}
}
