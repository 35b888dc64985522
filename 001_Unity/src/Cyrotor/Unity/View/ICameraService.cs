namespace Cyrotor.Unity.View
{
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The camera the world is seen through, and the controller that drives it.
	/// </summary>
	public interface ICameraService : IService
	{
		Camera Camera { get; }

		/// <summary>
		/// Setting it unbinds the old controller and binds the new one to the camera.
		/// </summary>
		ICameraController CameraController { get; set; }
	}
}
