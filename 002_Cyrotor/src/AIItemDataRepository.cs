/*
 * Builds one AIItemData per item definition and keeps each item's per-empire researched flags
 * current. Initialize loads the item and AI parameter databases, adds every definition, runs a
 * first technology pass and then registers itself as IAIItemDataRepository; RunAIThread repeats
 * that pass. Each item's AI parameters are gathered from the entry named after the item, from its
 * inherited references (recursively), from its ItemAttributes descriptors with the Tier suffix
 * cut, and from its abilities. Callers read items by name through TryGet or by enumerating the
 * stored values.
 */
using Cyrotor;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AIItemDataRepository : AIHelper, IAIItemDataRepository, IService, IEnumerable, IEnumerable<AIItemData>
{
	private IDatabase<AIParameterDatatableElement> aiParameterDatabase;

	private IDatabase<ItemDefinition> itemDefinitionDatabase;

	/// <summary>
	/// Keyed by item definition name; the Add in AddItemDefinition throws if two definitions share
	/// a name.
	/// </summary>
	private Dictionary<StaticString, AIItemData> itemDataRepository = new Dictionary<StaticString, AIItemData>();

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return itemDataRepository.Values.GetEnumerator();
	}

	public IEnumerator<AIItemData> GetEnumerator()
	{
		return itemDataRepository.Values.GetEnumerator();
	}

	public override System.Collections.IEnumerator Initialize(Cyrotor.Unity.Framework.IServiceContainer serviceContainer, Game game)
	{
		// Base initialization has to run first because UpdateTechnologyBit reads base.Game.
		yield return base.Initialize(serviceContainer, game);

		this.itemDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ItemDefinition>(false);
		this.aiParameterDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<AIParameterDatatableElement>(false);

		using (IEnumerator<ItemDefinition> enumerator = this.itemDefinitionDatabase.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				this.AddItemDefinition(enumerator.Current);
			}
		}

		this.UpdateTechnologyBit();
		// The repository is added to the container only after all items are loaded and the first
		// technology pass has run.
		serviceContainer.AddService<IAIItemDataRepository>(this);
	}

	public override void RunAIThread()
	{
		base.RunAIThread();
		this.UpdateTechnologyBit();
	}

	public bool TryGet(StaticString itemName, out AIItemData itemData)
	{
		return this.itemDataRepository.TryGetValue(itemName, out itemData);
	}

	/// <summary>
	/// Appends one instantiated parameter per non-null entry of the AI parameter element with this
	/// name; a missing element or a null array adds nothing.
	/// </summary>
	private void AddAIParameters(StaticString aiParameterName, ref List<IAIParameter<InterpreterContext>> aiParameters)
	{
		AIParameterDatatableElement aiParameterDatatableElement;
		if (this.aiParameterDatabase.TryGetValue(aiParameterName, out aiParameterDatatableElement))
		{
			if (aiParameterDatatableElement.AIParameters == null)
			{
				return;
			}
			AIParameterDatatableElement.AIParameter[] aIParameters = aiParameterDatatableElement.AIParameters;
			for (int i = 0; i < aIParameters.Length; i++)
			{
				AIParameterDatatableElement.AIParameter aIParameter = aIParameters[i];
				if (aIParameter == null)
				{
					continue;
				}
				IAIParameter<InterpreterContext> iAIParameter = aIParameter.Instantiate();
				aiParameters.Add(iAIParameter);
			}
		}
	}

	/// <summary>
	/// Walks inheritance depth-first: for each parent reference it adds that parent's parameters
	/// and then recurses into the parent's own parents. For example, if A inherits from B and B
	/// from C, A collects B's parameters and then C's. A null parent lookup ends that branch.
	/// </summary>
	private void AddAIParametersFromParent(ItemDefinition itemDefinition, ref List<IAIParameter<InterpreterContext>> aiParameters)
	{
		if (itemDefinition.ConstructibleElementReferencesToInheritFrom == null)
		{
			return;
		}
		for (int i = 0; i < itemDefinition.ConstructibleElementReferencesToInheritFrom.Length; i++)
		{
			this.AddAIParameters(itemDefinition.ConstructibleElementReferencesToInheritFrom[i].Name, ref aiParameters);
			ItemDefinition parentItemDefinition = this.itemDefinitionDatabase.GetValue(itemDefinition.ConstructibleElementReferencesToInheritFrom[i].Name);
			if (parentItemDefinition != null)
			{
				this.AddAIParametersFromParent(parentItemDefinition, ref aiParameters);
			}
		}
	}

	/// <summary>
	/// For each ItemAttributes descriptor, cuts the name from its last "Tier" onward and adds
	/// parameters under the rest, e.g. "SwordAttributesTier2" gives "SwordAttributes"; a name
	/// without "Tier", or with it only at index 0, is used whole.
	/// </summary>
	private void AddAIParametersFromStrategic(ItemDefinition itemDefinition, ref List<IAIParameter<InterpreterContext>> aiParameters)
	{
		if (itemDefinition.Descriptors == null)
		{
			return;
		}
		string attributeName = string.Empty;
		for (int i = 0; i < itemDefinition.Descriptors.Length; i++)
		{
			if (itemDefinition.Descriptors[i].Type == "ItemAttributes")
			{
				attributeName = (string)itemDefinition.Descriptors[i].Name;
				int tierIndex = attributeName.LastIndexOf("Tier");
				if (tierIndex > 0)
				{
					attributeName = attributeName.Remove(tierIndex);
				}
				this.AddAIParameters(attributeName, ref aiParameters);
			}
		}
	}

	/// <summary>
	/// When several descriptors of the same type exist, the last one sets Tier or ResourceName;
	/// Descriptors is read here without a null check.
	/// </summary>
	private void AddItemDefinition(ItemDefinition itemDefinition)
	{
		AIItemData aIItemData = new AIItemData(itemDefinition);
		for (int i = 0; i < itemDefinition.Descriptors.Length; i++)
		{
			if (itemDefinition.Descriptors[i].Type == "ItemTier")
			{
				aIItemData.Tier = (string)itemDefinition.Descriptors[i].Name;
			}
			if (itemDefinition.Descriptors[i].Type == "ItemMaterial")
			{
				// Cuts the prefix length from the front without checking, e.g. "ItemMaterialIron"
				// gives "Iron"; a name shorter than the prefix throws.
				aIItemData.ResourceName = itemDefinition.Descriptors[i].Name.ToString().Remove(0, "ItemMaterial".Length);
			}
		}
		this.LoadAIParameters(aIItemData);
		this.CheckItemAgainstNavalEquipment(aIItemData);
		this.itemDataRepository.Add(itemDefinition.Name, aIItemData);
	}

	private void LoadAIParameters(AIItemData itemData)
	{
		// Collection order is own entry, inherited parents, attribute entries, then abilities; a
		// parameter reached through several of these is added once per source.
		List<IAIParameter<InterpreterContext>> aiParameters = new List<IAIParameter<InterpreterContext>>();
		this.AddAIParameters(itemData.ItemDefinition.Name, ref aiParameters);
		this.AddAIParametersFromParent(itemData.ItemDefinition, ref aiParameters);
		this.AddAIParametersFromStrategic(itemData.ItemDefinition, ref aiParameters);
		if (itemData.ItemDefinition.AbilityReferences != null)
		{
			for (int i = 0; i < itemData.ItemDefinition.AbilityReferences.Length; i++)
			{
				this.AddAIParameters(itemData.ItemDefinition.AbilityReferences[i].Name, ref aiParameters);
			}
		}
		itemData.AIParameters = aiParameters.ToArray();
	}

	private void CheckItemAgainstNavalEquipment(AIItemData itemData)
	{
		bool isNaval = itemData.ItemDefinition.Tags.Contains("NavalItem");
		itemData.IsNaval = isNaval;
	}
	/// <summary>
	/// Marks an item researched for an empire index once that empire meets its technology
	/// prerequisites; a flag already set is neither rechecked nor cleared. The inner loop stops at
	/// the first empire that is not a MajorEmpire, so with empires [Major, Major, Minor, Major]
	/// only indices 0 and 1 are checked.
	/// </summary>
	private void UpdateTechnologyBit()
	{
		foreach (AIItemData current in this.itemDataRepository.Values)
		{
			for (int i = 0; i < base.Game.Empires.Length; i++)
			{
				if (!(base.Game.Empires[i] is MajorEmpire))
				{
					break;
				}
				if (!current.IsResearched(i) && DepartmentOfTheTreasury.CheckConstructiblePrerequisites(base.Game.Empires[i], current.ItemDefinition, new string[]
				{
					ConstructionFlags.Technology
				}))
				{
					current.SetResearched(i, true);
				}
			}
		}
	}
}
