/*
 * Launches a projectile visual when a launch event arrives and reports its hit back to the owning
 * pawn or unit. HandleEvent records the source, the target and the projectile data, and picks
 * random living pawns when the source is a pawn. LaunchProjectile then builds a straight or arced
 * Bézier path between the offset positions, spawns the loaded asset and starts it moving. Every
 * running projectile is tracked, so OnDestroy can unsubscribe from and destroy those still in
 * flight; the hit handler removes each one as it lands.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Math;

public class Alteration_Projectile : Alteration
{
	private WorldBattleUnit sourceBattleUnit;

	private WorldBattleUnit targetBattleUnit;

	private BattleActionData_Projectile projectileData;

	private WorldBattlePawn targetBattlePawn;

	private WorldBattlePawn sourceBattlePawn;

	/// <summary>
	/// Projectiles launched and not yet landed, each with this alteration subscribed to its hit
	/// event.
	/// </summary>
	private List<WorldBattleProjectile> runningProjectiles;

	/// <summary>
	/// Projectile data of each running projectile, as it was when that projectile was launched.
	/// </summary>
	private Dictionary<WorldBattleProjectile, BattleActionData_Projectile> runningProjectileData;

	/// <summary>
	/// True when the launch came from a whole unit, so positions use the units' barycenter dummies
	/// instead of pawn bones.
	/// </summary>
	private bool bindedOnUnits;

	private readonly StaticString name = new StaticString("Alteration_Projectile");

	public WorldBattleUnit WorldBattleUnit { get; private set; }

	public WorldBattlePawn WorldBattlePawn { get; private set; }

	public override StaticString Name
	{
		get
		{
			return name;
		}
	}

	public override void OnAlterationAdded()
	{
		base.OnAlterationAdded();
		// When attached to a pawn, the owning unit is read from the parent transform, so that
		// parent must exist.
		WorldBattlePawn = base.gameObject.GetComponent<WorldBattlePawn>();
		if (WorldBattlePawn != null)
		{
			WorldBattleUnit = base.gameObject.transform.parent.GetComponent<WorldBattleUnit>();
		}
		else
		{
			WorldBattleUnit = base.gameObject.GetComponent<WorldBattleUnit>();
		}
		runningProjectiles = new List<WorldBattleProjectile>();
		runningProjectileData = new Dictionary<WorldBattleProjectile, BattleActionData_Projectile>();
	}

	public override Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == Events.LaunchProjectile)
		{
			// Clears the previous launch's endpoints; projectileData and bindedOnUnits keep their
			// earlier values when the new parameters do not set them.
			sourceBattleUnit = null;
			targetBattleUnit = null;
			sourceBattlePawn = null;
			targetBattlePawn = null;
			// Expected parameters are the source pawn or unit, the target unit and the projectile
			// data; with fewer than three, nothing is launched.
			if (parameters.Length >= 3)
			{
				if (parameters[0] is WorldBattlePawn)
				{
					bindedOnUnits = false;
					sourceBattlePawn = parameters[0] as WorldBattlePawn;
				}
				else if (parameters[0] is WorldBattleUnit)
				{
					sourceBattleUnit = parameters[0] as WorldBattleUnit;
					bindedOnUnits = true;
				}
				if (parameters[1] is WorldBattleUnit)
				{
					targetBattleUnit = parameters[1] as WorldBattleUnit;
				}
				if (parameters[2] is BattleActionData_Projectile)
				{
					projectileData = parameters[2] as BattleActionData_Projectile;
				}
				if (!bindedOnUnits)
				{
					ComputeSourceAndTargetPawns();
				}
				LaunchProjectile();
			}
		}
		return Response.Pass;
	}

	protected override void OnDestroy()
	{
		for (int i = 0; i < runningProjectiles.Count; i++)
		{
			runningProjectiles[i].ProjectileHit -= WorldBattleProjectile_ProjectileHit;
			runningProjectiles[i].ForceDestruction();
		}
		runningProjectiles.Clear();
		base.OnDestroy();
	}

	private void LaunchProjectile()
	{
		WorldBattleUnit sourceUnit = sourceBattleUnit;
		WorldBattleUnit targetUnit = targetBattleUnit;
		WorldBattlePawn sourcePawn = sourceBattlePawn;
		WorldBattlePawn targetPawn = targetBattlePawn;
		BattleActionData_Projectile battleActionData_Projectile = projectileData;
		// Without projectile data or a target unit, no projectile is launched.
		if (battleActionData_Projectile == null || targetUnit == null)
		{
			return;
		}
		Transform originTransform = WorldBattleUnit.PawnBarycenterDummy.transform;
		// Pawn launches start at the named origin bone, or at the pawn's root when that bone is
		// not found; unit launches start at the source unit's barycenter dummy.
		if (!bindedOnUnits && sourcePawn != null)
		{
			originTransform = sourcePawn.transform.Search(battleActionData_Projectile.OriginBoneName);
			if (originTransform == null)
			{
				originTransform = sourcePawn.transform;
			}
		}
		else
		{
			originTransform = sourceUnit.PawnBarycenterDummy.transform;
		}
		// The offset is local to the origin, so it is rotated by the origin's rotation before
		// being added.
		Vector3 startingPosition = originTransform.position + originTransform.rotation * projectileData.LocalOriginOffset;
		Transform targetTransform = targetUnit.PawnBarycenterDummy.transform;
		// Unit launches, and pawn launches with no living target pawn, aim at the target unit's
		// barycenter dummy.
		if (!bindedOnUnits && targetPawn != null)
		{
			targetTransform = targetPawn.transform.Search(battleActionData_Projectile.TargetBoneName);
			if (targetTransform == null)
			{
				targetTransform = targetPawn.transform;
			}
		}
		Vector3 targetPosition = targetTransform.position + targetTransform.rotation * projectileData.LocalTargetOffset;
		// Moves the aim point by up to 0.2 units in a random direction, so repeated shots do not
		// land on exactly the same spot.
		targetPosition += UnityEngine.Random.insideUnitSphere * 0.2f;
		BezierPathDetailed bezierPathDetailed = BuildProjectileMotionSpline(startingPosition, targetPosition, battleActionData_Projectile);
		UnityEngine.Object asset = Resources.Load(battleActionData_Projectile.AssetPath);
		if (asset != null)
		{
			GameObject projectileObject = UnityEngine.Object.Instantiate(asset) as GameObject;
			if (projectileObject != null)
			{
				projectileObject.transform.position = startingPosition;
				// Faces along the first arc of the path when one exists, otherwise keeps the
				// origin's rotation.
				Quaternion rotation = originTransform.rotation;
				if (bezierPathDetailed != null)
				{
					BezierPathDetailed.ArcData arcByIndex = bezierPathDetailed.GetArcByIndex(0);
					if (arcByIndex != null)
					{
						rotation = arcByIndex.Rotation;
					}
				}
				projectileObject.transform.rotation = rotation;
				WorldBattleProjectile worldBattleProjectile = projectileObject.GetComponent<WorldBattleProjectile>();
				// Adds the mover component when the loaded asset has none.
				if (worldBattleProjectile == null)
				{
					worldBattleProjectile = projectileObject.AddComponent<WorldBattleProjectile>();
				}
				if (worldBattleProjectile != null)
				{
					worldBattleProjectile.Init(bezierPathDetailed, battleActionData_Projectile.Speed, projectileData.ProgressionRatioBeforeFadeOut);
					worldBattleProjectile.ProjectileHit += WorldBattleProjectile_ProjectileHit;
					// Only pawn-owned alterations tell their pawn that a projectile was launched.
					if (WorldBattlePawn != null)
					{
						WorldBattlePawn.LaunchProjectile();
					}
					// Tracked until its hit event fires or this alteration is destroyed.
					runningProjectiles.Add(worldBattleProjectile);
					runningProjectileData[worldBattleProjectile] = battleActionData_Projectile;
				}
			}
		}
	}

	private void ComputeSourceAndTargetPawns()
	{
		// A source pawn is chosen only when none was given and a source unit is known, picked
		// uniformly among its living pawns.
		if (sourceBattlePawn == null && sourceBattleUnit != null)
		{
			List<WorldBattlePawn> livingSourcePawns = new List<WorldBattlePawn>(sourceBattleUnit.WorldPawns.Length);
			for (int i = 0; i < sourceBattleUnit.WorldPawns.Length; i++)
			{
				if (sourceBattleUnit.WorldPawns[i].IsAlive)
				{
					livingSourcePawns.Add(sourceBattleUnit.WorldPawns[i]);
				}
			}
			if (livingSourcePawns.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, livingSourcePawns.Count);
				sourceBattlePawn = livingSourcePawns[index];
			}
		}
		List<WorldBattlePawn> livingTargetPawns = new List<WorldBattlePawn>(targetBattleUnit.WorldPawns.Length);
		for (int j = 0; j < targetBattleUnit.WorldPawns.Length; j++)
		{
			if (targetBattleUnit.WorldPawns[j].IsAlive)
			{
				livingTargetPawns.Add(targetBattleUnit.WorldPawns[j]);
			}
		}
		// With no living target pawn, targetBattlePawn stays null and the launch falls back to the
		// unit barycenter.
		if (livingTargetPawns.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, livingTargetPawns.Count);
			targetBattlePawn = livingTargetPawns[index];
		}
	}

	private BezierPathDetailed BuildProjectileMotionSpline(Vector3 startingPosition, Vector3 targetPosition, BattleActionData_Projectile projectileData)
	{
		Vector3[] controlPoints = null;
		// Linear trajectories use only the two endpoints; any other trajectory adds one control
		// point between them.
		if (projectileData.Trajectory == BattleActionData_Projectile.TrajectoryType.linear)
		{
			controlPoints = new Vector3[2] { startingPosition, targetPosition };
		}
		else
		{
			controlPoints = new Vector3[3];
			Vector3 toTarget = targetPosition - startingPosition;
			float magnitude = toTarget.magnitude;
			// For an arc, the control point sits above the midpoint at tan(Angle) times half the
			// distance: an Angle of 45 over a 10-unit shot puts it 5 units above the midpoint.
			float angleInRadians = projectileData.Angle * Mathf.Deg2Rad;
			float arcHeight = Mathf.Tan(angleInRadians) * magnitude / 2f;
			Vector3 controlPoint = startingPosition + Vector3.up * arcHeight + toTarget / 2f;
			controlPoints[0] = startingPosition;
			controlPoints[1] = controlPoint;
			controlPoints[2] = targetPosition;
		}
		BezierPathDetailed bezierPathDetailed = new BezierPathDetailed(controlPoints, 0.05f, 0f, projectileData.SpeedReductionFactorMax, projectileData.AccelerationDistance, projectileData.BrakingDistance);
		// The curve must be built here, before the projectile reads arcs and length from it.
		bezierPathDetailed.BuildCurve();
		return bezierPathDetailed;
	}

	private void WorldBattleProjectile_ProjectileHit(object sender, EventArgs e)
	{
		WorldBattleProjectile worldBattleProjectile = sender as WorldBattleProjectile;
		if (worldBattleProjectile == null)
		{
			return;
		}
		BattleActionData_Projectile hitData;
		if (!runningProjectileData.TryGetValue(worldBattleProjectile, out hitData))
		{
			hitData = projectileData;
		}
		// Pawn-owned alterations pass the hit to the pawn and then to its alterations; otherwise
		// the unit's alterations receive it.
		if (WorldBattlePawn != null)
		{
			WorldBattlePawn.OnProjectileHit(worldBattleProjectile);
			WorldBattlePawn.AlterationController.NotifyEvent(Events.ProjectileHit, new object[]
			{
				hitData
			});
		}
		else
		{
			WorldBattleUnit.AlterationController.NotifyEvent(Events.ProjectileHit, new object[]
			{
				hitData
			});
		}
		// Removing and unsubscribing here keeps OnDestroy from touching projectiles that already
		// landed.
		runningProjectiles.Remove(worldBattleProjectile);
		runningProjectileData.Remove(worldBattleProjectile);
		worldBattleProjectile.ProjectileHit -= WorldBattleProjectile_ProjectileHit;
	}
}
