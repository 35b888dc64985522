/*
 * Computes one modifier's value by starting from its base value and folding in each layer's boost
 * in list order, with one boost per layer name. Setting BaseValue, TurnUpdate and Refresh
 * recompute Value, but registering or removing a boost does not, so the owner has to refresh
 * afterwards.
 */
using System.Collections.Generic;
using Cyrotor;

public class AIContextModifier
{
	public AIContextModifier(StaticString modifierName, float baseValue)
	{
		this.Name = modifierName;
		this.BaseValue = baseValue;
	}

	public float BaseValue
	{
		get
		{
			return this.baseValue;
		}
		set
		{
			this.baseValue = value;
			this.Refresh();
		}
	}

	public StaticString Name { get; set; }

	public float Value { get; private set; }

	public List<AIContextBoost> Boosts
	{
		get
		{
			return this.boosts;
		}
	}

	public bool DebuggerFoldout { get; set; }

	public void Refresh()
	{
		this.Value = 0f;
		this.Value = this.baseValue;
		for (int i = 0; i < this.boosts.Count; i++)
		{
			// The boost setter clamps, so only a value passed to the boost constructor can fall
			// outside this range.
			if (this.boosts[i].Value < -1f || this.boosts[i].Value > 1f)
			{
				Diagnostics.LogWarning("Context modifier boost is not valid. Modifier = '{0}', Boost = '{1}', Layer = '{2}'.", new object[]
				{
					this.Name,
					this.boosts[i].Value,
					this.boosts[i].LayerName
				});
			}
			this.Value = AILayer.Boost(this.Value, this.boosts[i].Value);
		}
	}

	public void RegisterBoost(StaticString layerName, float boostValue, int timeout = -1)
	{
		for (int i = 0; i < this.boosts.Count; i++)
		{
			if (this.boosts[i].LayerName == layerName)
			{
				this.boosts[i].Value = boostValue;
				this.boosts[i].Timeout = timeout;
				return;
			}
		}
		this.boosts.Add(new AIContextBoost(layerName, boostValue, timeout));
	}

	public void RemoveBoost(StaticString layerName)
	{
		for (int i = 0; i < this.boosts.Count; i++)
		{
			if (this.boosts[i].LayerName == layerName)
			{
				this.boosts.RemoveAt(i);
				return;
			}
		}
	}

	public void TurnUpdate()
	{
		// Walks backwards so that RemoveAt does not shift entries not yet visited. A timeout of 2
		// becomes 1, then 0, and the boost is removed on the third update; the default -1 only
		// goes further negative and never reaches 0.
		for (int i = this.boosts.Count - 1; i >= 0; i--)
		{
			if (this.boosts[i].Timeout == 0)
			{
				this.boosts.RemoveAt(i);
			}
			else
			{
				this.boosts[i].Timeout--;
			}
		}
		this.Refresh();
	}

	private float baseValue;

	private List<AIContextBoost> boosts = new List<AIContextBoost>();
}
