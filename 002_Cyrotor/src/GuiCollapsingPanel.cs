/*
 * A GUI panel that grows or shrinks through a position modifier when its collapse toggle changes.
 * Loading resets the toggle to off and records the modifier's start and end heights. OnCollapse
 * writes these heights back, then animates forward when the toggle is on and in reverse when it is
 * off.
 */
using System.Collections;
using UnityEngine;

public class GuiCollapsingPanel : GuiPanel
{
	public AgeModifierPosition PositionModifier;

	public AgeControlToggle CollapseToggle;

	protected float minHeight;

	protected float maxHeight;

	protected virtual void OnApplyHighDefinition(float scale)
	{
		// Heights are scaled and rounded to whole pixels, so 40 at scale 1.5 becomes 60.
		this.minHeight = Mathf.Round(scale * this.minHeight);
		this.maxHeight = Mathf.Round(scale * this.maxHeight);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (this.CollapseToggle != null)
		{
			this.CollapseToggle.State = false;
		}
		if (this.PositionModifier != null)
		{
			this.minHeight = this.PositionModifier.StartHeight;
			this.maxHeight = this.PositionModifier.EndHeight;
		}
		yield break;
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		yield return base.OnShow(parameters);
		yield break;
	}

	protected override IEnumerator OnHide(bool instant)
	{
		yield return base.OnHide(instant);
		yield break;
	}

	protected virtual void OnCollapse(GameObject obj)
	{
		this.PositionModifier.StartHeight = this.minHeight;
		this.PositionModifier.EndHeight = this.maxHeight;
		if (obj.GetComponent<AgeControlToggle>().State)
		{
			this.PositionModifier.StartAnimation();
		}
		else
		{
			this.PositionModifier.StartAnimationReverse();
		}
	}
}
