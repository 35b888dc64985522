/*
 * Base panel whose content follows a Bind/Unbind pair: Refresh drops the old binding, binds the
 * given parameters and redraws, hiding drops the binding, and loading sets any alpha modifier on
 * the object to fade from 0 to 1.
 */
using System.Collections;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor;
using UnityEngine;

public class MetaPanel : GuiPanel
{
	public virtual void Bind(params object[] parameters)
	{
	}

	public virtual AgeTransform GetTooltipAnchor()
	{
		return null;
	}

	public virtual AgeTooltipAnchorMode GetTooltipAnchorMode()
	{
		return AgeTooltipAnchorMode.Default;
	}

	public virtual void Unbind()
	{
	}

	/// <summary>
	/// Binds the panel to the new parameters (the old ones unbound first) and refreshes it.
	/// </summary>
	public void Refresh(params object[] parameters)
	{
		this.Unbind();
		this.Bind(parameters);
		this.RefreshContent();
	}

	protected override IEnumerator OnHide(bool instant)
	{
		// Unbinding runs before the base hide, so no bound data is held while the panel is hidden.
		this.Unbind();
		yield return base.OnHide(instant);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		AgeModifierAlpha modifier = base.GetComponent<AgeModifierAlpha>();
		if (modifier != null)
		{
			modifier.StartAlpha = 0f;
			modifier.EndAlpha = 1f;
		}
	}
}
