/*
 * A per-label component that holds one terraform device and passes binding, unbinding and content
 * refresh on to its DeviceSublabel. Its height and width come from its AgeTransform. Mouse enter
 * and leave add and remove a cursor key with the IMouseCursorService.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Presentation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Gui.Tooltip;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.AchievementSystem;
using Cyrotor.Graphics.Allocators;
using Cyrotor.Graphics.Rendering.Batching;
using Cyrotor.Graphics.Simulation;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Audio.Emitter;
public class DeviceLabel : MonoBehaviour
{
	public TerraformDevice Device { get; private set; }

	public float Height
	{
		get
		{
			return this.AgeTransform.Height;
		}
	}

	public float Width
	{
		get
		{
			return this.AgeTransform.Width;
		}
	}

	/// <summary>
	/// Binding a different device unbinds the current one first. Binding the same device again
	/// skips the unbind but binds the sublabel again.
	/// </summary>
	public void Bind(global::TerraformDevice device, IGuiService guiService)
	{
		if (this.Device != null && this.Device != device)
		{
			this.Unbind();
		}
		this.Device = device;
		this.DeviceSublabel.Bind(this.Device, guiService);
	}

	public void Unbind()
	{
		this.DeviceSublabel.Unbind();
		this.Device = null;
	}

	/// <summary>
	/// Does nothing until a device is bound; after a refresh, the sublabel is made visible.
	/// </summary>
	public void RefreshContent()
	{
		if (this.Device == null)
		{
			return;
		}
		this.DeviceSublabel.RefreshContent();
		this.DeviceSublabel.AgeTransform.Visible = true;
	}

	private void OnMouseEnterCB()
	{
		IMouseCursorService service = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		global::Cyrotor.Diagnostics.Assert(service != null);
		// The key is the runtime type name, so the enter and leave calls pair up on the same key.
		service.AddKey(base.GetType().ToString());
	}

	private void OnMouseLeaveCB()
	{
		IMouseCursorService service = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();
		global::Cyrotor.Diagnostics.Assert(service != null);
		service.RemoveKey(base.GetType().ToString());
	}

	public AgeTransform AgeTransform;

	public global::DeviceSublabel DeviceSublabel;

	public global::UnityEngine.Vector2 PositionOffset = global::UnityEngine.Vector2.zero;
}
