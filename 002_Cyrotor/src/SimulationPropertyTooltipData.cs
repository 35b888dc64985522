/*
 * Holds a tooltip title and the properties it lists, parsed from a comma-separated string. A
 * leading '!' on an entry strips the character and sets that entry's bit in an int mask. For
 * example, "!A,B" yields properties A and B with mask 1, so IsPropertyInverted(0) is true and
 * IsPropertyInverted(1) is false.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;

public class SimulationPropertyTooltipData
{
	private int inverted;

	/// <summary>
	/// Leaves Properties null and no bits set.
	/// </summary>
	public SimulationPropertyTooltipData()
	{
	}

	public SimulationPropertyTooltipData(string title, string properties, IPropertyEffectFeatureProvider context = null)
	{
		this.Title = title;
		this.Context = context;
		string[] array = properties.Split(new char[]
		{
			','
		});
		this.Properties = new StaticString[array.Length];
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i][0] == '!')
			{
				this.inverted |= 1 << i;
				this.Properties[i] = array[i].Substring(1);
			}
			else
			{
				this.Properties[i] = array[i];
			}
		}
	}

	public string Title { get; set; }

	public StaticString[] Properties { get; set; }

	public IPropertyEffectFeatureProvider Context { get; set; }

	public StaticString StockName { get; set; }

	public float StockBonus { get; set; }

	public bool IsPropertyInverted(int index)
	{
		// Tests bit index of the mask set by the constructor.
		return (this.inverted & 1 << index) > 0;
	}
}
