/*
 * Holds AI-side data about one item definition, along with a bitmask recording which empires have
 * researched it.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Simulation.Advanced;

public class AIItemData
{
	public AIItemData(ItemDefinition itemDefinition)
	{
		this.ItemDefinition = itemDefinition;
	}

	public int TechnologyBits
	{
		get
		{
			return this.technologyBits;
		}
	}

	public IAIParameter<InterpreterContext>[] AIParameters { get; set; }

	public ItemDefinition ItemDefinition { get; set; }

	public StaticString ResourceName { get; set; }

	public string Tier { get; set; }

	public StaticString UnitTypeSlayered { get; set; }

	public bool IsResearched(int empireIndex)
	{
		// Each empire owns one bit, chosen by its index masked to 0–31, so indexes 0 and 32 share
		// a bit. For example, index 3 tests mask 8.
		return (this.technologyBits & 1 << (empireIndex & 31)) > 0;
	}

	public void SetResearched(int empireIndex, bool isResearched)
	{
		int empireBit = 1 << (empireIndex & 31);
		if (isResearched)
		{
			this.technologyBits |= empireBit;
			return;
		}
		empireBit = ~empireBit;
		this.technologyBits &= empireBit;
	}

	public override string ToString()
	{
		return string.Format("{0}", this.ItemDefinition.Name);
	}

	public bool IsNaval { get; set; }

	private int technologyBits;
}
