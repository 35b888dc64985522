/*
 * Holds one layer's boost for a modifier plus a turn timeout; the Value setter clamps to [-1, 1],
 * but the constructor stores boostValue unclamped.
 */
using Cyrotor;

public class AIContextBoost
{
	public AIContextBoost(StaticString layerName, float boostValue, int timeout = -1)
	{
		this.LayerName = layerName;
		this.value = boostValue;
		this.Timeout = timeout;
	}

	public StaticString LayerName { get; set; }

	public int Timeout { get; set; }

	public float Value
	{
		get
		{
			return this.value;
		}
		set
		{
			this.value = value;
			if (this.value < -1f)
			{
				this.value = -1f;
			}
			if (this.value > 1f)
			{
				this.value = 1f;
			}
		}
	}

	private float value;
}
