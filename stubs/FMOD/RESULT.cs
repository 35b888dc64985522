// Stand-in for the FMOD audio engine (namespace FMOD): the results its calls return. The stand-in
// loads, plays and mixes nothing; it answers OK wherever a real engine would have succeeded.
namespace FMOD
{
	/// <summary>
	/// The result of an FMOD call.
	/// </summary>
	public enum RESULT
	{
		OK,
		ERR_EVENT_NOTFOUND,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_UNINITIALIZED,
	}

	/// <summary>
	/// Texts for the results.
	/// </summary>
	public static class Error
	{
		public static string String(RESULT errcode)
		{
			switch (errcode)
			{
				case RESULT.OK:
					return "No errors.";
				case RESULT.ERR_EVENT_NOTFOUND:
					return "The requested event, event group, event category or event property could not be found.";
				case RESULT.ERR_INVALID_HANDLE:
					return "An invalid object handle was used.";
				case RESULT.ERR_INVALID_PARAM:
					return "An invalid parameter was passed to this function.";
				case RESULT.ERR_UNINITIALIZED:
					return "This command failed because the event system was not initialized.";
				default:
					return "Unknown error.";
			}
		}
	}
}
