namespace Cyrotor.Unity.View
{
	using System.Collections;
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The camera service: the scene's main camera (one of its own if the scene has none), handed
	/// to one controller at a time, which it updates after each frame's updates and tells of each
	/// change of the screen's aspect ratio.
	/// </summary>
	public class CameraManager : Manager, ICameraService
	{
		private ICameraController cameraController;
		private float aspectRatio;

		public Camera Camera { get; private set; }

		public ICameraController CameraController
		{
			get
			{
				return this.cameraController;
			}

			set
			{
				if (this.cameraController == value)
				{
					return;
				}

				if (this.cameraController != null)
				{
					this.cameraController.OnUnbindCamera();
				}

				this.cameraController = value;
				if (this.cameraController != null && this.Camera != null)
				{
					this.cameraController.OnBindCamera(this.Camera);
				}
			}
		}

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			this.Camera = Camera.main;
			if (this.Camera == null)
			{
				GameObject cameraObject = new GameObject("Main Camera");
				cameraObject.tag = "MainCamera";
				cameraObject.transform.parent = this.transform;
				this.Camera = cameraObject.AddComponent<Camera>();
			}

			this.aspectRatio = this.Camera.aspect;
			Services.AddService<ICameraService>(this);
		}

		protected override void Releasing()
		{
			this.CameraController = null;
			base.Releasing();
		}

		protected virtual void LateUpdate()
		{
			if (this.cameraController == null || this.Camera == null)
			{
				return;
			}

			float aspect = (Screen.height > 0) ? (Screen.width / (float)Screen.height) : this.Camera.aspect;
			if (aspect != this.aspectRatio)
			{
				this.aspectRatio = aspect;
				this.Camera.aspect = aspect;
				this.cameraController.OnAspectRatioChange(aspect);
			}

			this.cameraController.OnUpdateCamera();
		}
	}
}
