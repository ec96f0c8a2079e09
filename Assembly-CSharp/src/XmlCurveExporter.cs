/*
 * Keeps 28 battle-targeting curves editable in the Unity inspector and syncs them with XML files.
 * Start overwrites each curve field from its own file in a work-in-progress folder, when that file
 * exists, and records loaded curves by name in a dictionary. Setting Save makes the next Update
 * write all curves as one Datatable file of BattleTargetingAnimationCurve entries, then each curve
 * to its own file again, and clear the flag. GetCurve answers only from the dictionary, so only
 * curves found on disk at Start can be looked up by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class XmlCurveExporter : MonoBehaviour
{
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
	public AnimationCurve NumberOfAliveOpponents;
	/// <summary>
	/// Forced to false in Start; once set at runtime, the next Update performs the export.
	/// </summary>
	public bool Save;

	/// <summary>
	/// Keyed by curve name and filled only by DeserializeAnimationCurve, so curves never loaded
	/// from a file are absent.
	/// </summary>
	protected Dictionary<string, AnimationCurve> animationCurves;

	public void Start()
	{
		// Must exist before the loads below, which write into it.
		this.animationCurves = new Dictionary<string, AnimationCurve>();
		this.Save = false;

		// Load order does not matter: each curve has its own file and its own dictionary key.
		this.DeserializeAnimationCurve("DistanceByGround", ref this.DistanceByGround);
		this.DeserializeAnimationCurve("DistanceByBirdEye", ref this.DistanceByBirdEye);
		this.DeserializeAnimationCurve("TargetHP", ref this.TargetHP);
		this.DeserializeAnimationCurve("TargetAtk", ref this.TargetAtk);
		this.DeserializeAnimationCurve("TargetDef", ref this.TargetDef);
		this.DeserializeAnimationCurve("TargetMorale", ref this.TargetMorale);
		this.DeserializeAnimationCurve("TargetSpeed", ref this.TargetSpeed);
		this.DeserializeAnimationCurve("Boolean", ref this.Boolean);
		this.DeserializeAnimationCurve("WithinAttackRange", ref this.WithinAttackRange);
		this.DeserializeAnimationCurve("WithinMovementRange", ref this.WithinMovementRange);
		this.DeserializeAnimationCurve("IsTargetUnitClassMelee", ref this.IsTargetUnitClassMelee);
		this.DeserializeAnimationCurve("IsTargetUnitClassCavalry", ref this.IsTargetUnitClassCavalry);
		this.DeserializeAnimationCurve("IsTargetUnitClassRanged", ref this.IsTargetUnitClassRanged);
		this.DeserializeAnimationCurve("IsTargetUnitClassFlying", ref this.IsTargetUnitClassFlying);
		this.DeserializeAnimationCurve("IsTargetUnitClassSupport", ref this.IsTargetUnitClassSupport);
		this.DeserializeAnimationCurve("OrientationDifference", ref this.OrientationDifference);
		this.DeserializeAnimationCurve("TargetPlaysBeforeMe", ref this.TargetPlaysBeforeMe);
		this.DeserializeAnimationCurve("IsTargetPositionAdjacentToOpponent", ref this.IsTargetPositionAdjacentToOpponent);
		this.DeserializeAnimationCurve("IsTargetPositionAdjacentToAlly", ref this.IsTargetPositionAdjacentToAlly);
		this.DeserializeAnimationCurve("DifferenceMyAndTargetInitiative", ref this.DifferenceMyAndTargetInitiative);
		this.DeserializeAnimationCurve("DifferenceMyAtkAndTargetDef", ref this.DifferenceMyAtkAndTargetDef);
		this.DeserializeAnimationCurve("DifferenceMyDefAndTargetAtk", ref this.DifferenceMyDefAndTargetAtk);
		this.DeserializeAnimationCurve("DifferenceMyCriticalAndTargetCritical", ref this.DifferenceMyCriticalAndTargetCritical);
		this.DeserializeAnimationCurve("TargetPositionWalkableNeighbours", ref this.TargetPositionWalkableNeighbours);
		this.DeserializeAnimationCurve("TargetPositionImpassableNeighbours", ref this.TargetPositionImpassableNeighbours);
		this.DeserializeAnimationCurve("WithinAttackAndMoveRange", ref this.WithinAttackAndMoveRange);
		this.DeserializeAnimationCurve("TargetedByAlliesCount", ref this.TargetedByAlliesCount);
		this.DeserializeAnimationCurve("NumberOfAliveOpponents", ref this.NumberOfAliveOpponents);
	}

	/// <summary>
	/// The serializer type comes from the curve instance, so a null curve throws before any file is
	/// opened. The file is overwritten and lands in the folder DeserializeAnimationCurve reads, so
	/// it is reloaded on the next Start; the relative path depends on the process's working
	/// directory.
	/// </summary>
	public void SerializeAnimationCurve(string curveUniqueName, AnimationCurve curve)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(curve.GetType());

		using (StreamWriter streamWriter = new StreamWriter(Path.Combine("./Assets/#Work in Progress/#Battle Targetting Curve/curve", curveUniqueName + ".xml"), false))
		{
			xmlSerializer.Serialize(streamWriter, curve);
		}
	}

	public void SerializeAnimationCurves()
	{
		// Entries are written in this order, each named by the string given here rather than read
		// from the field.
		List<BattleTargetingAnimationCurve> lCurves = new List<BattleTargetingAnimationCurve>();

		lCurves.Add(new BattleTargetingAnimationCurve("DistanceByGround", this.DistanceByGround));
		lCurves.Add(new BattleTargetingAnimationCurve("DistanceByBirdEye", this.DistanceByBirdEye));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetHP", this.TargetHP));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetAtk", this.TargetAtk));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetDef", this.TargetDef));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetMorale", this.TargetMorale));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetSpeed", this.TargetSpeed));
		lCurves.Add(new BattleTargetingAnimationCurve("Boolean", this.Boolean));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetUnitClassMelee", this.IsTargetUnitClassMelee));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetUnitClassCavalry", this.IsTargetUnitClassCavalry));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetUnitClassRanged", this.IsTargetUnitClassRanged));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetUnitClassFlying", this.IsTargetUnitClassFlying));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetUnitClassSupport", this.IsTargetUnitClassSupport));
		lCurves.Add(new BattleTargetingAnimationCurve("OrientationDifference", this.OrientationDifference));
		lCurves.Add(new BattleTargetingAnimationCurve("WithinAttackRange", this.WithinAttackRange));
		lCurves.Add(new BattleTargetingAnimationCurve("WithinMovementRange", this.WithinMovementRange));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetPlaysBeforeMe", this.TargetPlaysBeforeMe));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetPositionAdjacentToOpponent", this.IsTargetPositionAdjacentToOpponent));
		lCurves.Add(new BattleTargetingAnimationCurve("IsTargetPositionAdjacentToAlly", this.IsTargetPositionAdjacentToAlly));
		lCurves.Add(new BattleTargetingAnimationCurve("DifferenceMyAndTargetInitiative", this.DifferenceMyAndTargetInitiative));
		lCurves.Add(new BattleTargetingAnimationCurve("DifferenceMyAtkAndTargetDef", this.DifferenceMyAtkAndTargetDef));
		lCurves.Add(new BattleTargetingAnimationCurve("DifferenceMyDefAndTargetAtk", this.DifferenceMyDefAndTargetAtk));
		lCurves.Add(new BattleTargetingAnimationCurve("DifferenceMyCriticalAndTargetCritical", this.DifferenceMyCriticalAndTargetCritical));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetPositionWalkableNeighbours", this.TargetPositionWalkableNeighbours));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetPositionImpassableNeighbours", this.TargetPositionImpassableNeighbours));
		lCurves.Add(new BattleTargetingAnimationCurve("WithinAttackAndMoveRange", this.WithinAttackAndMoveRange));
		lCurves.Add(new BattleTargetingAnimationCurve("TargetedByAlliesCount", this.TargetedByAlliesCount));
		lCurves.Add(new BattleTargetingAnimationCurve("NumberOfAliveOpponents", this.NumberOfAliveOpponents));

		// Replaces the serializer's default list root, ArrayOfBattleTargetingAnimationCurve, with
		// a Datatable element.
		XmlRootAttribute xmlRootAttribute = new XmlRootAttribute()
		{
			ElementName = "Datatable"
		};
		XmlSerializer xmlSerializer = new XmlSerializer(lCurves.GetType(), xmlRootAttribute);

		// Overwrites any existing datatable file at this relative path.
		using (StreamWriter streamWriter = new StreamWriter(Path.Combine("./Public/Simulation", "BattleTargetingAnimationCurve.xml"), false))
		{
			xmlSerializer.Serialize(streamWriter, lCurves);
		}
	}

	/// <summary>
	/// The incoming curve must be non-null, since its runtime type picks the serializer.
	/// </summary>
	public void DeserializeAnimationCurve(string curveUniqueName, ref AnimationCurve curve)
	{
		XmlSerializer xmlSerializer = new XmlSerializer(curve.GetType());
		// A missing file or folder leaves the field as it was and adds no dictionary entry; other
		// errors, such as malformed XML, escape and stop the remaining loads in Start.
		try
		{
			// The false argument turns off encoding detection from byte order marks.
			using (StreamReader streamReader = new StreamReader(Path.Combine("./Assets/#Work in Progress/#Battle Targetting Curve/curve", curveUniqueName + ".xml"), false))
			{
				curve = xmlSerializer.Deserialize(streamReader) as AnimationCurve;
				// Removing first lets a name loaded twice replace its entry instead of throwing on
				// a duplicate key.
				this.animationCurves.Remove(curveUniqueName);
				this.animationCurves.Add(curveUniqueName, curve);
			}
		}
		catch (FileNotFoundException)
		{
		}
		catch (DirectoryNotFoundException)
		{
		}
	}

	/// <summary>
	/// When the name is absent, TryGetValue sets the ref argument to null, discarding whatever it
	/// held.
	/// </summary>
	public void GetCurve(string curveName, ref AnimationCurve curve)
	{
		this.animationCurves.TryGetValue(curveName, out curve);
	}

	public void Update()
	{
		// The flag is cleared only after both exports succeed; if either throws, Save stays true
		// and the export is retried the next frame.
		if (this.Save)
		{
			this.SerializeAnimationCurves();
			this.SerialiazeAll();
			this.Save = false;
		}
	}

	/// <summary>
	/// Writes each of the 28 curves to its own file in field order; a null curve throws and stops
	/// the curves after it.
	/// </summary>
	public void SerialiazeAll()
	{
		this.SerializeAnimationCurve("DistanceByGround", this.DistanceByGround);
		this.SerializeAnimationCurve("DistanceByBirdEye", this.DistanceByBirdEye);
		this.SerializeAnimationCurve("TargetHP", this.TargetHP);
		this.SerializeAnimationCurve("TargetAtk", this.TargetAtk);
		this.SerializeAnimationCurve("TargetDef", this.TargetDef);
		this.SerializeAnimationCurve("TargetMorale", this.TargetMorale);
		this.SerializeAnimationCurve("TargetSpeed", this.TargetSpeed);
		this.SerializeAnimationCurve("Boolean", this.Boolean);
		this.SerializeAnimationCurve("IsTargetUnitClassMelee", this.IsTargetUnitClassMelee);
		this.SerializeAnimationCurve("IsTargetUnitClassCavalry", this.IsTargetUnitClassCavalry);
		this.SerializeAnimationCurve("IsTargetUnitClassRanged", this.IsTargetUnitClassRanged);
		this.SerializeAnimationCurve("IsTargetUnitClassFlying", this.IsTargetUnitClassFlying);
		this.SerializeAnimationCurve("IsTargetUnitClassSupport", this.IsTargetUnitClassSupport);
		this.SerializeAnimationCurve("OrientationDifference", this.OrientationDifference);
		this.SerializeAnimationCurve("WithinAttackRange", this.WithinAttackRange);
		this.SerializeAnimationCurve("WithinMovementRange", this.WithinMovementRange);
		this.SerializeAnimationCurve("TargetPlaysBeforeMe", this.TargetPlaysBeforeMe);
		this.SerializeAnimationCurve("IsTargetPositionAdjacentToOpponent", this.IsTargetPositionAdjacentToOpponent);
		this.SerializeAnimationCurve("IsTargetPositionAdjacentToAlly", this.IsTargetPositionAdjacentToAlly);
		this.SerializeAnimationCurve("DifferenceMyAndTargetInitiative", this.DifferenceMyAndTargetInitiative);
		this.SerializeAnimationCurve("DifferenceMyAtkAndTargetDef", this.DifferenceMyAtkAndTargetDef);
		this.SerializeAnimationCurve("DifferenceMyDefAndTargetAtk", this.DifferenceMyDefAndTargetAtk);
		this.SerializeAnimationCurve("DifferenceMyCriticalAndTargetCritical", this.DifferenceMyCriticalAndTargetCritical);
		this.SerializeAnimationCurve("TargetPositionWalkableNeighbours", this.TargetPositionWalkableNeighbours);
		this.SerializeAnimationCurve("TargetPositionImpassableNeighbours", this.TargetPositionImpassableNeighbours);
		this.SerializeAnimationCurve("WithinAttackAndMoveRange", this.WithinAttackAndMoveRange);
		this.SerializeAnimationCurve("TargetedByAlliesCount", this.TargetedByAlliesCount);
		this.SerializeAnimationCurve("NumberOfAliveOpponents", this.NumberOfAliveOpponents);
	}
}
