namespace Cyrotor.Unity.View
{
	using UnityEngine;

	/// <summary>
	/// Drives the camera while a view has it: bound when the view takes the camera, updated each
	/// frame, told when the screen's aspect ratio changes, unbound when another takes it.
	/// </summary>
	public interface ICameraController
	{
		Camera Camera { get; }

		void OnBindCamera(Camera camera);

		void OnUnbindCamera();

		void OnUpdateCamera();

		void OnAspectRatioChange(float aspectRatio);
	}
}
