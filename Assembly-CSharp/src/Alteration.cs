/*
 * Base component for one effect attached to a GameObject and driven by an AlterationController.
 * The controller passes named events to each alteration through HandleEvent in descending Priority
 * order, and it stops the dispatch when one returns Stop. When added, an alteration gets position,
 * entity-mapping and effect services from the game and from the current world view. For effects it
 * falls back to an FxManager on fxManagerParent. On destroy it runs OnDisable and drops those
 * service references.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor;
using System;
using System.Diagnostics;
using System.Runtime;
using UnityEngine;
using Debug = System.Diagnostics.Debug;

public class Alteration : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// Shared names for the events that AlterationController.NotifyEvent hands to HandleEvent.
	/// </summary>
	public static class Events
	{
		public static StaticString AlterationDefaultFx = "Alteration_DefaultFx";

		public static StaticString AlterationFootStep = "Alteration_FootStep";

		public static StaticString AlterationUnitMove = "Alteration_UnitMove";

		public static StaticString AlterationHit = "Alteration_Hit";

		public static StaticString AlterationResolveHit = "Alteration_ResolveHit";

		public static StaticString AlterationTakeDamage = "Alteration_TakeDamage";

		public static StaticString AlterationHeal = "Alteration_Heal";

		public static StaticString AlterationDefenseReduction = "Alteration_DefenseReduction";

		public static StaticString AlterationDefenseBoost = "Alteration_DefenseBoost";

		public static StaticString StopAllFx = "StopAllFx";

		public static StaticString TargetingPhaseStart = "TargetingPhaseStart";

		public static StaticString RoundStart = "RoundStart";

		public static StaticString RoundEnd = "RoundEnd";

		public static StaticString BattleActionStart = "BattleActionStart";

		public static StaticString BattleActionEnd = "BattleActionEnd";

		public static StaticString BattleActionApplied = "BattleActionApplied";

		public static StaticString ParseInstructionEnd = "ParseInstructionEnd";

		public static StaticString AlterationDeathEnd = "Alteration_DeathEnd";

		public static StaticString AlterationProjectile = "Alteration_Projectile";

		public static StaticString AlterationAttackEnd = "Alteration_AttackEnd";

		public static StaticString DisplayUnitTargeting = "DisplayUnitTargeting";

		public static StaticString HideUnitTargeting = "HideUnitTargeting";

		public static StaticString UnitTargetingChanged = "UnitTargetingChanged";

		public static StaticString UnitDead = "UnitDead";

		public static StaticString UnitRevived = "UnitRevived";

		public static StaticString UnitStatusFxInitiative = "UnitStatusFxInitiative";

		public static StaticString UnitStatusFxTargeted = "UnitStatusFxTargeted";

		public static StaticString UnitPositionChanged = "UnitPositionChanged";

		public static StaticString BattleEnd = "BattleEnd";

		public static StaticString LaunchProjectile = "LaunchProjectile";

		public static StaticString ProjectileHit = "ProjectileHit";

		public static StaticString AlterationBattleVisualEffect = "Alteration_BattleVisualEffect";
	}

	public enum Response
	{
		Pass,
		Stop
	}

	/// <summary>
	/// Reference values for Priority. The controller sorts larger numbers first, so an alteration
	/// at 1000 sees each event before one at 0.
	/// </summary>
	public const int HighestPriority = 1000;

	public const int HighPriority = 100;

	public const int LowPriority = 10;

	public const int LowestPriority = 0;

	protected IGlobalPositionningService positionService;

	protected IWorldPositionningService worldPositionningService;

	protected GameObject fxManagerParent;

	[Ancillary]
	protected IWorldEntityMappingService WorldEntityMappingService
	{
		get;
		set;
	}

	[Ancillary]
	protected IFxService FxService
	{
		get;
		set;
	}

	public virtual StaticString Name
	{
		get;
		private set;
	}

	/// <summary>
	/// Starts at 10 from Awake and is replaced by AlterationData.Priority when the controller finds
	/// data for this alteration.
	/// </summary>
	public int Priority
	{
		get;
		set;
	}

	public AlterationData AlterationData
	{
		get;
		internal set;
	}

	protected AlterationController AlterationController
	{
		get;
		set;
	}

	/// <summary>
	/// The default answer Pass lets the controller go on to the next, lower-priority alteration;
	/// returning Stop ends the dispatch of that event.
	/// </summary>
	public virtual Response HandleEvent(StaticString eventName, params object[] parameters)
	{
		return Response.Pass;
	}

	public virtual void OnAlterationAdded()
	{
		this.WorldEntityMappingService = null;
		this.positionService = null;
		// World positioning comes from the game's own service set, so it is found only when a game
		// with services exists.
		IGameService service = Services.GetService<IGameService>();
		if (service != null && service.Game != null && service.Game.Services != null)
		{
			this.worldPositionningService = service.Game.Services.GetService<IWorldPositionningService>();
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			// The other services belong to the active world view technique. Without a world view,
			// positionService and WorldEntityMappingService stay null and FxService keeps its
			// earlier value.
			WorldView worldView = viewService.CurrentView as WorldView;
			if (worldView != null)
			{
				this.positionService = worldView.CurrentWorldViewTechnique.Services.GetService<IGlobalPositionningService>();
				this.WorldEntityMappingService = worldView.CurrentWorldViewTechnique.GetService<IWorldEntityMappingService>();
				this.FxService = worldView.CurrentWorldViewTechnique.GetService<IFxService>();
			}
		}
		// Fallback for effects: use the FxManager on fxManagerParent, adding one if none is there,
		// and enable it so that it runs.
		if (this.FxService == null && this.fxManagerParent != null)
		{
			this.FxService = (this.fxManagerParent.GetComponent<FxManager>() as IFxService);
			if (this.FxService == null)
			{
				this.fxManagerParent.AddComponent<FxManager>();
				this.FxService = (this.fxManagerParent.GetComponent<FxManager>() as IFxService);
			}
			((FxManager)this.FxService).enabled = true;
		}
		// Cached so the alteration can reach the controller on its own GameObject.
		this.AlterationController = (base.GetComponent<AlterationController>() as AlterationController);
	}

	public virtual void OnAlterationRemoved()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		// LowPriority is the default until AddAlteration applies the value from the data.
		this.Priority = 10;
	}

	protected virtual new void OnDestroy()
	{
		// OnDisable runs first, so any override still sees the services before they are set to
		// null.
		this.OnDisable();
		this.worldPositionningService = null;
		this.positionService = null;
		this.WorldEntityMappingService = null;
		this.FxService = null;
	}

	public virtual void OnDisable()
	{
	}
}
