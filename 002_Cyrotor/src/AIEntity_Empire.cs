using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// AI entity for the whole of a major empire (its cities have their own entities): the layers of
/// the empire's strategy, attitude and diplomacy, expansion, armies, military and navy,
/// exploration, economy, espionage and battles. Its context reads the limits of the AI parameters under the empire
/// entity's registry path.
/// </summary>
public class AIEntity_Empire : AIEntity
{
	public AIEntity_Empire(Empire empire) : base(empire)
	{
	}

	public MajorEmpire MajorEmpire
	{
		get
		{
			return base.Empire as MajorEmpire;
		}
	}

	public override IEnumerator Initialize()
	{
		yield return base.Initialize();
		yield break;
	}

	public override IEnumerator Load()
	{
		yield return base.Load();
		yield break;
	}

	protected override void RegisterContext()
	{
		base.RegisterContext();
		base.Context.RegistryPath = "AI/MajorEmpire/AIEntity_Empire/AIContext/MaximalValueForAIParameters/";
	}

	/// <summary>
	/// The attitude comes before the layers that weigh it; the strategy after the layers whose needs
	/// it arbitrates.
	/// </summary>
	protected override void RegisterLayers()
	{
		base.RegisterLayers();
		base.AddLayer(new AILayer_Attitude());
		base.AddLayer(new AILayer_AmasEmpire());
		base.AddLayer(new AILayer_AccountManager());
		base.AddLayer(new AILayer_Research());
		base.AddLayer(new AILayer_EmpirePlan());
		base.AddLayer(new AILayer_Economy());
		base.AddLayer(new AILayer_Exploration());
		base.AddLayer(new AILayer_ArmyManagement());
		base.AddLayer(new AILayer_Colonization());
		base.AddLayer(new AILayer_Military());
		base.AddLayer(new AILayer_War());
		base.AddLayer(new AILayer_Diplomacy());
		base.AddLayer(new AILayer_Dissent());
		base.AddLayer(new AILayer_Navy());
		base.AddLayer(new AILayer_Manta());
		base.AddLayer(new AILayer_Wonder());
		base.AddLayer(new AILayer_WeatherControl());
		base.AddLayer(new AILayer_EmpireAntiSpy());
		base.AddLayer(new AILayer_AutoAction());
		base.AddLayer(new AILayer_Encounter());
		base.AddLayer(new AILayer_Strategy());
	}
}
