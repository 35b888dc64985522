using System.Collections;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The accounts of a major empire's AI: each resource it spends on several purposes (money on
/// the army and the economy, prestige on the empire plans, diplomacy and conversion) is shared
/// between accounts, each receiving its part (the personality sets the parts) of the stock and of
/// the net income. The evaluable messages name the account that pays them; the needs of the agents
/// read what an account holds and what it earns each turn.
/// </summary>
[PersonalityRegistryPath("AI/MajorEmpire/AIEntity_Empire/AILayer_AccountManager")]
public class AILayer_AccountManager : AILayer
{
	public static readonly StaticString ConversionAccountName = "Conversion";

	public static readonly StaticString DiplomacyAccountName = "Diplomacy";

	public static readonly StaticString EconomyAccountName = "Economy";

	public static readonly StaticString EmpirePlanAccountName = "EmpirePlan";

	public static readonly StaticString MilitaryAccountName = "Military";

	/// <summary>
	/// The account of what is paid outside of any account.
	/// </summary>
	public static readonly StaticString NoAccountName = "NoAccount";

	/// <summary>
	/// The parts of the money (the rest going to the economy) and of the prestige (the rest going
	/// to the empire plans).
	/// </summary>
	[InfluencedByPersonality]
	public float MilitaryMoneyRatio = 0.3f;

	[InfluencedByPersonality]
	public float DiplomacyPrestigeRatio = 0.3f;

	[InfluencedByPersonality]
	public float ConversionPrestigeRatio = 0.2f;

	private readonly Dictionary<StaticString, List<Account>> accountsByResource = new Dictionary<StaticString, List<Account>>();

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public AILayer_AccountManager()
	{
	}

	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		InfluencedByPersonalityAttribute.LoadFieldAndPropertyValues(base.AIEntity.Empire, this);
		this.departmentOfTheTreasury = base.AIEntity.Empire.GetAgency<DepartmentOfTheTreasury>();
		this.accountsByResource.Clear();
		this.AddAccount(DepartmentOfTheTreasury.Resources.EmpireMoney, AILayer_AccountManager.MilitaryAccountName, this.MilitaryMoneyRatio);
		this.AddAccount(DepartmentOfTheTreasury.Resources.EmpireMoney, AILayer_AccountManager.EconomyAccountName, 1f - this.MilitaryMoneyRatio);
		this.AddAccount(DepartmentOfTheTreasury.Resources.EmpirePoint, AILayer_AccountManager.DiplomacyAccountName, this.DiplomacyPrestigeRatio);
		this.AddAccount(DepartmentOfTheTreasury.Resources.EmpirePoint, AILayer_AccountManager.ConversionAccountName, this.ConversionPrestigeRatio);
		this.AddAccount(DepartmentOfTheTreasury.Resources.EmpirePoint, AILayer_AccountManager.EmpirePlanAccountName, 1f - this.DiplomacyPrestigeRatio - this.ConversionPrestigeRatio);
		yield break;
	}

	public override void Release()
	{
		this.accountsByResource.Clear();
		this.departmentOfTheTreasury = null;
		base.Release();
	}

	/// <summary>
	/// What the account of the resource holds now (its part of the stock, less the saving that
	/// keeps a falling income from bankrupting the empire) and its part of the income; false when
	/// the resource has no such account.
	/// </summary>
	public bool TryGetAccountInfos(StaticString accountName, StaticString resourceName, out float credit, out float ratio)
	{
		credit = 0f;
		ratio = 0f;
		Account account = this.GetAccount(accountName, resourceName);
		if (account == null)
		{
			return false;
		}
		this.RefreshAccount(account, resourceName);
		credit = account.GetAvailableAmount();
		ratio = account.CurrentProfitPercent;
		return true;
	}

	private void AddAccount(StaticString resourceName, StaticString accountName, float ratio)
	{
		List<Account> accounts;
		if (!this.accountsByResource.TryGetValue(resourceName, out accounts))
		{
			accounts = new List<Account>();
			this.accountsByResource.Add(resourceName, accounts);
		}
		accounts.Add(new Account(accountName, (ratio < 0f) ? 0f : ratio));
	}

	private Account GetAccount(StaticString accountName, StaticString resourceName)
	{
		List<Account> accounts;
		if (!this.accountsByResource.TryGetValue(resourceName, out accounts))
		{
			return null;
		}
		return accounts.Find((Account match) => match.AccountTag == accountName);
	}

	private void RefreshAccount(Account account, StaticString resourceName)
	{
		float stock = 0f;
		float net = 0f;
		if (this.departmentOfTheTreasury != null)
		{
			this.departmentOfTheTreasury.TryGetResourceStockValue(base.AIEntity.Empire.SimulationObject, resourceName, out stock, true);
			this.departmentOfTheTreasury.TryGetNetResourceValue(base.AIEntity.Empire.SimulationObject, resourceName, out net, true);
		}
		account.EstimatedBalance = stock * account.CurrentProfitPercent;
		account.EstimatedNetOutcome = net * account.CurrentProfitPercent;
	}
}
