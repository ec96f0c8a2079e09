/*
 * Runs a queue of battle events for one pawn, counts projectiles in flight to decide when an
 * attack is over, and fades the pawn's materials in or out through a four-state lifecycle. Each
 * frame, Update advances the event queue and moves the state between alive and dead based on the
 * animator's Death flag. It then raises the shader visibility value while alive or lowers it while
 * vanishing. When the fade reaches zero, PerformDeath(true) deactivates the object, and
 * PerformResurrection reactivates it. Ignite fetches the animator constraint that IsAlive reads,
 * so it has to run before the alive checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldBattlePawn : WorldPawn, IWorldBattleEventQueue<WorldBattlePawn>, IWorldBattleEventCompliant
{
	/// <summary>
	/// Projectiles launched minus projectiles that have hit, reset by OnRangedAttackStart; at zero
	/// or below the attack may finish.
	/// </summary>
	private int launchedProjectilesCount;

	private BattleActionData_Projectile currentProjectileData;

	/// <summary>
	/// Set when FinishAttack comes while projectiles are still flying, so that the last hit raises
	/// ActionsFinished instead.
	/// </summary>
	private bool isWaitingForRemainingProjectiles;

	/// <summary>
	/// 0 means hidden and 1 means fully shown; it is written into the x component of the _Status
	/// shader vector.
	/// </summary>
	private float visibilityStatus;

	private WorldBattlePawnState worldBattlePawnState;

	public WorldPawnAnimatorConstraint WorldPawnAnimatorConstraint { get; protected set; }

	public WorldBattleEvent<WorldBattlePawn> CurrentRunningEvent { get; private set; }

	private Queue<WorldBattleEvent<WorldBattlePawn>> worldBattleEventQueue = new Queue<WorldBattleEvent<WorldBattlePawn>>();

	private static string visibilityStatusShaderName = "_Status";

	/// <summary>
	/// -1 means the property id has not been looked up yet; it is resolved on the first material
	/// update.
	/// </summary>
	private static int visibilityStatusShaderId = -1;

	/// <summary>
	/// Seconds for a full fade from 1 to 0, while apparitionDuration is the time from 0 to 1.
	/// </summary>
	private static float vanishingDuration = 5f;

	private static float apparitionDuration = 4f;

	public event EventHandler<WorldBattlePawnActionsFinishedEventArgs> ActionsFinished;

	public BattleActionData_Projectile CurrentProjectileData
	{
		get
		{
			return this.currentProjectileData;
		}
	}

	public override bool IsAlive
	{
		get
		{
			return !this.WorldPawnAnimatorConstraint.Death;
		}
	}

	public void ClearWorldBattleEventQueue()
	{
		// Each pending event is cleaned as it is removed, whereas RoundStart drops events without
		// cleaning them.
		while (this.worldBattleEventQueue.Count > 0)
		{
			this.worldBattleEventQueue.Dequeue().Clean();
		}
		this.CurrentRunningEvent = null;
	}

	public void Enqueue(WorldBattleEvent<WorldBattlePawn> worldBattleEvent)
	{
		this.worldBattleEventQueue.Enqueue(worldBattleEvent);
	}

	/// <summary>
	/// Returns false only when the queue is empty. The head is peeked rather than removed, so it
	/// stays queued while it runs. It is executed whenever it reports NeedExecution and dequeued
	/// once it is finished. At most one event finishes per call, so the next one starts on a later
	/// frame.
	/// </summary>
	public bool EventUpdate()
	{
		if (this.worldBattleEventQueue.Count == 0)
		{
			return false;
		}
		if (this.CurrentRunningEvent == null)
		{
			this.CurrentRunningEvent = this.worldBattleEventQueue.Peek();
		}
		if (this.CurrentRunningEvent != null)
		{
			if (this.CurrentRunningEvent.NeedExecution)
			{
				this.CurrentRunningEvent.Execute();
			}
			if (this.CurrentRunningEvent.IsFinished)
			{
				this.worldBattleEventQueue.Dequeue();
				this.CurrentRunningEvent = null;
			}
		}
		return true;
	}

	public void LaunchProjectile()
	{
		this.launchedProjectilesCount++;
	}

	/// <summary>
	/// Raises ActionsFinished now if nothing is in flight or there is no projectile data; otherwise
	/// it waits for OnProjectileHit.
	/// </summary>
	public void FinishAttack()
	{
		if (!this.CanFinishAttack())
		{
			this.isWaitingForRemainingProjectiles = true;
		}
		else
		{
			this.OnAttackEnd();
		}
	}

	public void OnRangedAttackStart(BattleActionData_Projectile projectileData)
	{
		this.launchedProjectilesCount = 0;
		this.currentProjectileData = projectileData;
		this.isWaitingForRemainingProjectiles = false;
	}

	/// <summary>
	/// Example: three launches give a count of 3, and FinishAttack then sets the waiting flag. Hits
	/// take the count 3→2→1→0, and the third hit ends the attack.
	/// </summary>
	public void OnProjectileHit(WorldBattleProjectile projectile)
	{
		this.AlterationController.NotifyEvent(Alteration.Events.AlterationHit, new object[0]);
		this.launchedProjectilesCount--;
		if (this.isWaitingForRemainingProjectiles && this.CanFinishAttack())
		{
			this.OnAttackEnd();
		}
	}

	public void PerformSpawn()
	{
		this.visibilityStatus = 0f;
		this.UpdateMaterialVisibilityStatus();
	}

	/// <summary>
	/// Does nothing while the pawn is alive. Otherwise every call ends the attack and clears the
	/// queue. An instant kill hides and deactivates at once. A normal death from NeverUpdated or
	/// Alive only starts vanishing, and Update completes the fade. A pawn that is already vanishing
	/// is left as it is.
	/// </summary>
	public void PerformDeath(bool instantKill)
	{
		if (this.IsAlive)
		{
			return;
		}
		this.OnAttackEnd();
		this.FormationIndex = -1;
		this.ClearWorldBattleEventQueue();
		if (instantKill)
		{
			this.worldBattlePawnState = WorldBattlePawnState.DeadDeactivated;
			this.visibilityStatus = 0f;
			this.UpdateMaterialVisibilityStatus();
			base.gameObject.SetActive(false);
			return;
		}
		if (this.worldBattlePawnState == WorldBattlePawnState.NeverUpdated || this.worldBattlePawnState == WorldBattlePawnState.Alive)
		{
			this.worldBattlePawnState = WorldBattlePawnState.DeadVanishing;
			return;
		}
		if (this.worldBattlePawnState != WorldBattlePawnState.DeadVanishing)
		{
			if (this.worldBattlePawnState == WorldBattlePawnState.DeadDeactivated)
			{
				this.visibilityStatus = 0f;
				this.UpdateMaterialVisibilityStatus();
				base.gameObject.SetActive(false);
				return;
			}
		}
	}

	public void PerformResurrection(int formationIndex, Vector3 position)
	{
		base.gameObject.SetActive(true);
		this.WorldPawnAnimatorConstraint.Flags = global::WorldPawnAnimatorConstraint.PawnFlags.Idle;
		this.FormationIndex = formationIndex;
		base.transform.localPosition = position;
		// With the state at Alive, Update fades the pawn back in from its current visibility.
		this.worldBattlePawnState = WorldBattlePawnState.Alive;
	}

	public void RoundEnd()
	{
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundEnd, new object[0]);
		}
	}

	public void RoundStart()
	{
		// Events are dropped here without Clean being called on them.
		this.worldBattleEventQueue.Clear();
		this.CurrentRunningEvent = null;
		if (this.AlterationController != null)
		{
			this.AlterationController.NotifyEvent(Alteration.Events.RoundStart, new object[0]);
		}
	}

	public override IEnumerator Ignite(Unit unit, int index, bool isInEquipmentPanel, Cyrotor.Unity.Framework.IServiceProvider serviceProvider)
	{
		this.WorldPawnAnimatorConstraint = base.GetComponent<WorldPawnAnimatorConstraint>();
		this.AddFxAlteration();
		yield return base.Ignite(unit, index, isInEquipmentPanel, serviceProvider);
		yield break;
	}

	protected void AddFxAlteration()
	{
		if (base.GetComponent<MecanimEventEmitter>() == null)
		{
			base.gameObject.AddComponent<MecanimEventEmitter>();
		}
		if (base.GetComponent<Alteration_DefaultFx>() == null)
		{
			base.gameObject.AddComponent<Alteration_DefaultFx>();
		}
		if (base.GetComponent<Alteration_Death>() == null)
		{
			base.gameObject.AddComponent<Alteration_Death>();
		}
		if (base.GetComponent<Alteration_AnimationEvent>() == null)
		{
			base.gameObject.AddComponent<Alteration_AnimationEvent>();
		}
		if (base.GetComponent<Alteration_Projectile>() == null)
		{
			base.gameObject.AddComponent<Alteration_Projectile>();
		}
	}

	protected override void Update()
	{
		// Without a unit nothing runs, not even base.Update.
		if (this.Unit == null)
		{
			return;
		}
		this.EventUpdate();
		if (this.worldBattlePawnState == WorldBattlePawnState.NeverUpdated)
		{
			if (this.IsAlive)
			{
				this.worldBattlePawnState = WorldBattlePawnState.Alive;
			}
		}
		else if (this.worldBattlePawnState == WorldBattlePawnState.DeadVanishing || this.worldBattlePawnState == WorldBattlePawnState.DeadDeactivated)
		{
			// A dead pawn whose Death flag has cleared, for example after resurrection, returns to
			// Alive and fades back in.
			if (this.IsAlive)
			{
				this.worldBattlePawnState = WorldBattlePawnState.Alive;
			}
		}
		else if (this.worldBattlePawnState == WorldBattlePawnState.Alive && !this.IsAlive && GameManager.Preferences.GameGraphicSettings.StartUnitVanishingImmediatly)
		{
			this.worldBattlePawnState = WorldBattlePawnState.DeadVanishing;
		}
		if (this.worldBattlePawnState == WorldBattlePawnState.Alive)
		{
			this.ApparitionUpdate();
		}
		else if (this.worldBattlePawnState == WorldBattlePawnState.DeadVanishing)
		{
			this.VanishingUpdate();
		}
		base.Update();
	}

	private bool CanFinishAttack()
	{
		return this.currentProjectileData == null || this.launchedProjectilesCount <= 0;
	}

	private void VanishingUpdate()
	{
		float duration = WorldBattlePawn.vanishingDuration;
		float deltaTime = Time.deltaTime;
		// At 60 fps the step is about 0.0167/5 ≈ 0.0033, so a full fade takes 5 seconds; the
		// result is clamped at 0.
		float newVisibilityStatus = Math.Max(0f, this.visibilityStatus - deltaTime / duration);
		if (newVisibilityStatus != this.visibilityStatus)
		{
			this.visibilityStatus = newVisibilityStatus;
			this.UpdateMaterialVisibilityStatus();
		}
		// At exactly zero, PerformDeath(true) hides and deactivates the object, which stops
		// further fading.
		if (this.visibilityStatus == 0f)
		{
			this.PerformDeath(true);
		}
	}

	private void ApparitionUpdate()
	{
		float deltaTime = Time.deltaTime;
		float newVisibilityStatus = Math.Min(1f, this.visibilityStatus + deltaTime / WorldBattlePawn.apparitionDuration);
		if (newVisibilityStatus != this.visibilityStatus)
		{
			this.visibilityStatus = newVisibilityStatus;
			this.UpdateMaterialVisibilityStatus();
		}
	}

	private void UpdateMaterialVisibilityStatus()
	{
		if (WorldBattlePawn.visibilityStatusShaderId == -1)
		{
			WorldBattlePawn.visibilityStatusShaderId = Shader.PropertyToID(WorldBattlePawn.visibilityStatusShaderName);
		}
		if (this.Materials != null)
		{
			Vector4 status = new Vector4(this.visibilityStatus, 0f, 0f, 0f);
			for (int i = 0; i < this.Materials.Length; i++)
			{
				Material material = this.Materials[i];
				// Materials whose shader lacks the property are skipped.
				if (material.HasProperty(WorldBattlePawn.visibilityStatusShaderId))
				{
					material.SetVector(WorldBattlePawn.visibilityStatusShaderId, status);
				}
			}
		}
	}

	private void OnAttackEnd()
	{
		// With no subscribers, ending an attack has no effect.
		if (this.ActionsFinished != null)
		{
			this.ActionsFinished(this, new WorldBattlePawnActionsFinishedEventArgs(this));
		}
	}

	private enum WorldBattlePawnState
	{
		NeverUpdated,
		Alive,
		DeadVanishing,
		DeadDeactivated
	}
}
