/*
 * Keeps a set of editable AnimationCurve fields for battle targeting in sync with XML files on
 * disk. Start creates the name-to-curve map and then loads each curve from its own XML file in a
 * work folder, replacing the field and recording it in the map. Setting the public Save flag makes
 * the next Update write all curves into one combined datatable file and then each curve back to
 * its own file, after which Save is cleared. GetCurve looks curves up by the same short names used
 * for the per-curve files.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

public class XmlCurveExporter : MonoBehaviour {

	/// <summary>
	/// One UnityEngine curve per targeting input. Each field's name is repeated as a string in
	/// Start, SerialiazeAll and SerializeAnimationCurves, where it serves as file name, map key and
	/// datatable entry name, so renaming or adding a field means updating all three places.
	/// </summary>
	public AnimationCurve DistanceByGround;
	public AnimationCurve DistanceByBirdEye;
	public AnimationCurve TargetHP;
	public AnimationCurve TargetAtk;
	public AnimationCurve TargetDef;
	public AnimationCurve TargetMorale;
	public AnimationCurve TargetSpeed;
	public AnimationCurve Boolean;
	public AnimationCurve IsTargetUnitClassMelee;
	public AnimationCurve IsTargetUnitClassCavalry;
	public AnimationCurve IsTargetUnitClassRanged;
	public AnimationCurve IsTargetUnitClassFlying;
	public AnimationCurve IsTargetUnitClassSupport;
	public AnimationCurve OrientationDifference;
	public AnimationCurve WithinAttackRange;
	public AnimationCurve WithinMovementRange;
	public AnimationCurve TargetPlaysBeforeMe;
	public AnimationCurve IsTargetPositionAdjacentToOpponent;
	public AnimationCurve IsTargetPositionAdjacentToAlly;
	public AnimationCurve DifferenceMyAndTargetInitiative;
	public AnimationCurve DifferenceMyAtkAndTargetDef;
	public AnimationCurve DifferenceMyDefAndTargetAtk;
	public AnimationCurve DifferenceMyCriticalAndTargetCritical;
	public AnimationCurve TargetPositionWalkableNeighbours;
	public AnimationCurve TargetPositionImpassableNeighbours;
	public AnimationCurve WithinAttackAndMoveRange;
	public AnimationCurve TargetedByAlliesCount;
	public AnimationCurve TargetedBySameAlliesCount;
	public AnimationCurve NumberOfAliveOpponents;
	public AnimationCurve OpponentsDebufferRatio;
	public AnimationCurve HasTargetNegativeGroundBattleActions;
	public AnimationCurve HasTargetPositiveGroundBattleActions;
	public AnimationCurve HasTargetBattleEffectsIApply;
	public AnimationCurve DifferenceMyAndTargetAltitude;
	public AnimationCurve TargetPositionHigherNeighbours;
	public AnimationCurve TargetPositionLowerNeighbours;
	public AnimationCurve TargetPositionTargetedByAlliesNeighbours;
	public AnimationCurve TargetPositionTargetedByEnemiesNeighbours;
	/// <summary>
	/// Checked every frame by Update; set it to true to write all curves once. Start clears it, so
	/// a true value present at load does not trigger a write.
	/// </summary>
	public bool Save;

    /// <summary>
    /// Maps short curve name to the curve object loaded for it; only curves whose file was read in
    /// Start are present.
    /// </summary>
    protected Dictionary<string, AnimationCurve> animationCurves;


	public void Start() {
        // Created before any load, because DeserializeAnimationCurve writes into it and would fail
        // on a null map.
        this.animationCurves = new Dictionary<string, AnimationCurve>();

		Save = false;
		// Each call replaces the field through ref only when its file exists; a missing file
		// leaves the field as it was. The order differs from the save methods, but that does not
		// matter because each curve is keyed by its own name.
		DeserializeAnimationCurve("DistanceByGround", ref DistanceByGround);
		DeserializeAnimationCurve("DistanceByBirdEye", ref DistanceByBirdEye);
		DeserializeAnimationCurve("TargetHP", ref TargetHP);
		DeserializeAnimationCurve("TargetAtk", ref TargetAtk);
		DeserializeAnimationCurve("TargetDef", ref TargetDef);
		DeserializeAnimationCurve("TargetMorale", ref TargetMorale);
		DeserializeAnimationCurve("TargetSpeed", ref TargetSpeed);
		DeserializeAnimationCurve("Boolean", ref Boolean);
		DeserializeAnimationCurve("WithinAttackRange", ref WithinAttackRange);
		DeserializeAnimationCurve("WithinMovementRange", ref WithinMovementRange);
		DeserializeAnimationCurve("IsTargetUnitClassMelee", ref IsTargetUnitClassMelee);
		DeserializeAnimationCurve("IsTargetUnitClassCavalry", ref IsTargetUnitClassCavalry);
		DeserializeAnimationCurve("IsTargetUnitClassRanged", ref IsTargetUnitClassRanged);
		DeserializeAnimationCurve("IsTargetUnitClassFlying", ref IsTargetUnitClassFlying);
		DeserializeAnimationCurve("IsTargetUnitClassSupport", ref IsTargetUnitClassSupport);
		DeserializeAnimationCurve("OrientationDifference", ref OrientationDifference);
		DeserializeAnimationCurve("TargetPlaysBeforeMe", ref TargetPlaysBeforeMe);
		DeserializeAnimationCurve("IsTargetPositionAdjacentToOpponent", ref IsTargetPositionAdjacentToOpponent);
		DeserializeAnimationCurve("IsTargetPositionAdjacentToAlly", ref IsTargetPositionAdjacentToAlly);
		DeserializeAnimationCurve("DifferenceMyAndTargetInitiative", ref DifferenceMyAndTargetInitiative);
		DeserializeAnimationCurve("DifferenceMyAtkAndTargetDef", ref DifferenceMyAtkAndTargetDef);
		DeserializeAnimationCurve("DifferenceMyDefAndTargetAtk", ref DifferenceMyDefAndTargetAtk);
		DeserializeAnimationCurve("DifferenceMyCriticalAndTargetCritical", ref DifferenceMyCriticalAndTargetCritical);
		DeserializeAnimationCurve("TargetPositionWalkableNeighbours", ref TargetPositionWalkableNeighbours);
		DeserializeAnimationCurve("TargetPositionImpassableNeighbours", ref TargetPositionImpassableNeighbours);
		DeserializeAnimationCurve("WithinAttackAndMoveRange", ref WithinAttackAndMoveRange);
		DeserializeAnimationCurve("TargetedByAlliesCount", ref TargetedByAlliesCount);
		DeserializeAnimationCurve("TargetedBySameAlliesCount", ref TargetedBySameAlliesCount);
		DeserializeAnimationCurve("NumberOfAliveOpponents", ref NumberOfAliveOpponents);
		DeserializeAnimationCurve("OpponentsDebufferRatio", ref OpponentsDebufferRatio);
		DeserializeAnimationCurve("HasTargetNegativeGroundBattleActions", ref HasTargetNegativeGroundBattleActions);
		DeserializeAnimationCurve("HasTargetPositiveGroundBattleActions", ref HasTargetPositiveGroundBattleActions);
		DeserializeAnimationCurve("HasTargetBattleEffectsIApply", ref HasTargetBattleEffectsIApply);
		DeserializeAnimationCurve("DifferenceMyAndTargetAltitude", ref DifferenceMyAndTargetAltitude);
		DeserializeAnimationCurve("TargetPositionHigherNeighbours", ref TargetPositionHigherNeighbours);
		DeserializeAnimationCurve("TargetPositionLowerNeighbours", ref TargetPositionLowerNeighbours);
		DeserializeAnimationCurve("TargetPositionTargetedByAlliesNeighbours", ref TargetPositionTargetedByAlliesNeighbours);
		DeserializeAnimationCurve("TargetPositionTargetedByEnemiesNeighbours", ref TargetPositionTargetedByEnemiesNeighbours);
	}

	/// <summary>
	/// Writes one curve to its name plus ".xml" in the work folder, the same path
	/// DeserializeAnimationCurve reads, so a save followed by the next Start reloads the curve.
	/// </summary>
	public void SerializeAnimationCurve(string curveUniqueName,AnimationCurve curve){
		// The serializer type comes from the curve instance, so a null curve throws here before
		// any file is opened.
		XmlSerializer serializer = new XmlSerializer(curve.GetType());
		
		// The false argument means overwrite rather than append; the relative path resolves
		// against the process working directory.
		using(StreamWriter stream = new StreamWriter(System.IO.Path.Combine("./Assets/#Work in Progress/#Battle Targetting Curve/curve", curveUniqueName + ".xml"), false))
		{
			serializer.Serialize(stream, curve);
		}
	}

	/// <summary>
	/// Bundles every curve into one list of framework AnimationCurve entries, each named with the
	/// BattleTargetingNormalizationCurve_ prefix plus the field name, and writes them as a single
	/// XML datatable.
	/// </summary>
	public void SerializeAnimationCurves() {
		var curves = new List<Cyrotor.Unity.Framework.AnimationCurve>();

        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DistanceByGround", this.DistanceByGround));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DistanceByBirdEye", this.DistanceByBirdEye));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetHP", this.TargetHP));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetAtk", this.TargetAtk));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetDef", this.TargetDef));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetMorale", this.TargetMorale));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetSpeed", this.TargetSpeed));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_Boolean", this.Boolean));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetUnitClassMelee", this.IsTargetUnitClassMelee));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetUnitClassCavalry", this.IsTargetUnitClassCavalry));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetUnitClassRanged", this.IsTargetUnitClassRanged));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetUnitClassFlying", this.IsTargetUnitClassFlying));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetUnitClassSupport", this.IsTargetUnitClassSupport));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_OrientationDifference", this.OrientationDifference));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_WithinAttackRange", this.WithinAttackRange));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_WithinMovementRange", this.WithinMovementRange));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPlaysBeforeMe", this.TargetPlaysBeforeMe));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetPositionAdjacentToOpponent", this.IsTargetPositionAdjacentToOpponent));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_IsTargetPositionAdjacentToAlly", this.IsTargetPositionAdjacentToAlly));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DifferenceMyAndTargetInitiative", this.DifferenceMyAndTargetInitiative));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DifferenceMyAtkAndTargetDef", this.DifferenceMyAtkAndTargetDef));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DifferenceMyDefAndTargetAtk", this.DifferenceMyDefAndTargetAtk));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DifferenceMyCriticalAndTargetCritical", this.DifferenceMyCriticalAndTargetCritical));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionWalkableNeighbours", this.TargetPositionWalkableNeighbours));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionImpassableNeighbours", this.TargetPositionImpassableNeighbours));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_WithinAttackAndMoveRange", this.WithinAttackAndMoveRange));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetedByAlliesCount", this.TargetedByAlliesCount));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetedBySameAlliesCount", this.TargetedBySameAlliesCount));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_NumberOfAliveOpponents", this.NumberOfAliveOpponents));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_OpponentsDebufferRatio", this.OpponentsDebufferRatio));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_HasTargetNegativeGroundBattleActions", this.HasTargetNegativeGroundBattleActions));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_HasTargetPositiveGroundBattleActions", this.HasTargetPositiveGroundBattleActions));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_HasTargetBattleEffectsIApply", this.HasTargetBattleEffectsIApply));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_DifferenceMyAndTargetAltitude", this.DifferenceMyAndTargetAltitude));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionHigherNeighbours", this.TargetPositionHigherNeighbours));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionLowerNeighbours", this.TargetPositionLowerNeighbours));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionTargetedByAlliesNeighbours", this.TargetPositionTargetedByAlliesNeighbours));
        curves.Add(new Cyrotor.Unity.Framework.AnimationCurve("BattleTargetingNormalizationCurve_TargetPositionTargetedByEnemiesNeighbours", this.TargetPositionTargetedByEnemiesNeighbours));

        // Overrides the root element name that XmlSerializer would otherwise derive from the list
        // type, so the document root is Datatable.
        var root = new XmlRootAttribute();
        root.ElementName = "Datatable";
        var serializer = new XmlSerializer(curves.GetType(), root);
        // Overwrites AnimationCurves[BattleTargeting].xml under ./Public/Simulation; that
        // directory must already exist, since the writer does not create it.
        using (StreamWriter stream = new StreamWriter(System.IO.Path.Combine("./Public/Simulation", "AnimationCurves[BattleTargeting].xml"), false))
		{
        	serializer.Serialize(stream, curves);
        }
    }

	/// <summary>
	/// Loads one curve by short name; the ref parameter lets the same method update whichever field
	/// is passed in.
	/// </summary>
	public void DeserializeAnimationCurve(string curveUniqueName, ref AnimationCurve curve) {
		// The serializer is typed from the field's current value, so the field must be non-null
		// before Start calls this.
		XmlSerializer deserializer = new XmlSerializer(curve.GetType());
		try {
			// Here the false argument turns off encoding detection from byte-order marks; it does
			// not select a file mode.
			using (StreamReader stream = new StreamReader(System.IO.Path.Combine("./Assets/#Work in Progress/#Battle Targetting Curve/curve", curveUniqueName + ".xml"), false)) {
				// On success the field is replaced by a new object, so any reference to the old
				// curve held elsewhere no longer matches the field.
				curve = deserializer.Deserialize(stream) as AnimationCurve;
                // Removing before adding makes a repeated load of the same name replace the entry
                // instead of throwing on a duplicate key.
                this.animationCurves.Remove(curveUniqueName);
                this.animationCurves.Add(curveUniqueName, curve);
			}
		} catch (FileNotFoundException exception) {
			Cyrotor.Diagnostics.LogWarning(exception);
		}
	}

    /// <summary>
    /// Sets curve to the stored object, or to null when the name was never loaded, so the caller's
    /// previous value is overwritten either way. Keys are the short names used in Start, without
    /// the datatable prefix.
    /// </summary>
    public void GetCurve(string curveName, ref AnimationCurve curve) {
        this.animationCurves.TryGetValue(curveName, out curve);
    }

    /// <summary>
    /// Runs the save once per Save toggle: the combined datatable first, then each per-curve file.
    /// If either step throws, Save stays true and the save is tried again on the next frame.
    /// </summary>
    public void Update () {
		if (Save){
			SerializeAnimationCurves();
			SerialiazeAll();
			Save = false;
		}
	}

	/// <summary>
	/// Writes every curve field to its own file under the short name Start reads, so edits made
	/// before saving are loaded again on the next Start.
	/// </summary>
	public void SerialiazeAll(){
		SerializeAnimationCurve("DistanceByGround",DistanceByGround);
		SerializeAnimationCurve("DistanceByBirdEye",DistanceByBirdEye);
		SerializeAnimationCurve("TargetHP",TargetHP);
		SerializeAnimationCurve("TargetAtk",TargetAtk);
		SerializeAnimationCurve("TargetDef",TargetDef);
		SerializeAnimationCurve("TargetMorale",TargetMorale);
		SerializeAnimationCurve("TargetSpeed",TargetSpeed);
		SerializeAnimationCurve("Boolean",Boolean);
		SerializeAnimationCurve("IsTargetUnitClassMelee",IsTargetUnitClassMelee);
		SerializeAnimationCurve("IsTargetUnitClassCavalry",IsTargetUnitClassCavalry);
		SerializeAnimationCurve("IsTargetUnitClassRanged",IsTargetUnitClassRanged);
		SerializeAnimationCurve("IsTargetUnitClassFlying",IsTargetUnitClassFlying);
		SerializeAnimationCurve("IsTargetUnitClassSupport",IsTargetUnitClassSupport);
		SerializeAnimationCurve("OrientationDifference",OrientationDifference);
		SerializeAnimationCurve("WithinAttackRange",WithinAttackRange);
		SerializeAnimationCurve("WithinMovementRange",WithinMovementRange);
		SerializeAnimationCurve("TargetPlaysBeforeMe",TargetPlaysBeforeMe);
		SerializeAnimationCurve("IsTargetPositionAdjacentToOpponent",IsTargetPositionAdjacentToOpponent);
		SerializeAnimationCurve("IsTargetPositionAdjacentToAlly",IsTargetPositionAdjacentToAlly);
		SerializeAnimationCurve("DifferenceMyAndTargetInitiative",DifferenceMyAndTargetInitiative);
		SerializeAnimationCurve("DifferenceMyAtkAndTargetDef",DifferenceMyAtkAndTargetDef);
		SerializeAnimationCurve("DifferenceMyDefAndTargetAtk",DifferenceMyDefAndTargetAtk);
		SerializeAnimationCurve("DifferenceMyCriticalAndTargetCritical",DifferenceMyCriticalAndTargetCritical);
		SerializeAnimationCurve("TargetPositionWalkableNeighbours",TargetPositionWalkableNeighbours);
		SerializeAnimationCurve("TargetPositionImpassableNeighbours",TargetPositionImpassableNeighbours);
		SerializeAnimationCurve("WithinAttackAndMoveRange", WithinAttackAndMoveRange);
		SerializeAnimationCurve("TargetedByAlliesCount", TargetedByAlliesCount);
		SerializeAnimationCurve("TargetedBySameAlliesCount", TargetedBySameAlliesCount);
		SerializeAnimationCurve("NumberOfAliveOpponents", NumberOfAliveOpponents);
		SerializeAnimationCurve("OpponentsDebufferRatio", OpponentsDebufferRatio);
		SerializeAnimationCurve("HasTargetNegativeGroundBattleActions", HasTargetNegativeGroundBattleActions);
		SerializeAnimationCurve("HasTargetPositiveGroundBattleActions", HasTargetPositiveGroundBattleActions);
		SerializeAnimationCurve("HasTargetBattleEffectsIApply", HasTargetBattleEffectsIApply);
		SerializeAnimationCurve("DifferenceMyAndTargetAltitude", DifferenceMyAndTargetAltitude);
		SerializeAnimationCurve("TargetPositionHigherNeighbours", TargetPositionHigherNeighbours);
		SerializeAnimationCurve("TargetPositionLowerNeighbours", TargetPositionLowerNeighbours);
		SerializeAnimationCurve("TargetPositionTargetedByAlliesNeighbours", TargetPositionTargetedByAlliesNeighbours);
		SerializeAnimationCurve("TargetPositionTargetedByEnemiesNeighbours", TargetPositionTargetedByEnemiesNeighbours);
	}

}
