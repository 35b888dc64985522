// Stand-in for the Steam client behind Cyrotor.Interop.Steamworks: the result codes carried by its
// callbacks.
namespace Cyrotor.Interop.Steamworks
{
	/// <summary>
	/// The result of a Steam request.
	/// </summary>
	public enum EResult
	{
		OK = 1,
		FileNotFound = 9,

		/// <summary>
		/// OK under its name in the Steam headers.
		/// </summary>
		k_EResultOK = OK,
	}
}
