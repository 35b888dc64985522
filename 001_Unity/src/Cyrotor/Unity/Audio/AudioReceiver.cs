namespace Cyrotor.Unity.Audio
{
	using Cyrotor.Unity.Framework;
	using UnityEngine;

	/// <summary>
	/// The player's ears in the world: after each frame's updates, it places the audio engine's
	/// listener where it is, facing as it faces, moving as it moved.
	/// </summary>
	public class AudioReceiver : Cyrotor.Unity.Framework.Behaviour
	{
		private Vector3 lastPosition;

		protected virtual void LateUpdate()
		{
			AudioManager audioManager = Services.GetService<IAudioEventService>() as AudioManager;
			Vector3 position = this.transform.position;
			Vector3 velocity = (Time.deltaTime > 0f) ? (position - this.lastPosition) / Time.deltaTime : Vector3.zero;
			this.lastPosition = position;
			if (audioManager != null)
			{
				audioManager.Set3DListenerAttributes(position, velocity, this.transform.forward, this.transform.up);
			}
		}
	}
}
