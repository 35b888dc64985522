// Part of the engine stand-in (stubs/UnityEngine): stands in for the Unity engine's UnityEngine.Behaviour, a
// component that can be enabled and disabled.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get
			{
				return this.isEnabled;
			}

			set
			{
				if (this.isEnabled == value)
				{
					return;
				}

				this.isEnabled = value;
				if (this.IsDestroyed || (object)this.gameObject == null || !this.gameObject.activeInHierarchy || !this.Awoken)
				{
					return;
				}

				if (value)
				{
					Engine.Enable(this);
				}
				else
				{
					Engine.Disable(this);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return this.isEnabled && !this.IsDestroyed && (object)this.gameObject != null && this.gameObject.activeInHierarchy; }
		}
	}
}
