/*
 * Picks a moral battle-effect element by sign and size: 3 gives PositiveMoral_3, -2 gives
 * NegativeMoral_2, and 0 counts as positive.
 */
using UnityEngine;

public class GuiBattleEffect_Moral : GuiBattleEffect
{
	public GuiBattleEffect_Moral(int moral)
	{
		this.moral = moral;
	}

	protected override void GenerateGuiElement()
	{
		if (this.moral >= 0)
		{
			base.GenerateGuiElement("BattleEffect_PositiveMoral_" + this.moral);
		}
		else
		{
			base.GenerateGuiElement("BattleEffect_NegativeMoral_" + Mathf.Abs(this.moral));
		}
	}

	private int moral;
}
