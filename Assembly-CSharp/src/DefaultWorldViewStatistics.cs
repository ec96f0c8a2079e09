/*
 * Keeps a name-keyed table of render figures, each holding a screen occupation percent and a
 * panoramic value, which callers write with RegisterStatistics and read with GetStatistics or
 * Statistics. BindServices must run first. It takes the world controller from the technique, finds
 * the player controller repository through the game service, subscribes to its active-controller
 * change and registers itself as IWorldViewStatisticsService. Each change is passed on as
 * ReferenceEmpireChanged, and ReferenceEmpire reads the active controller's empire on every call.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections;
using System.Collections.Generic;

public class DefaultWorldViewStatistics : WorldViewTechniqueAncillary, IService, IWorldViewStatisticsService
{
	public DefaultWorldViewStatistics()
	{
	}

	// Events
	public event EventHandler ReferenceEmpireChanged;
	
	// Properties
	public Empire ReferenceEmpire
	{
		get
		{
			// Gives null before BindServices has set the repository, after Unload or Releasing
			// drops it, and while no controller is active.
			if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
			{
				return null;
			}

			// The as cast also gives null when the active empire is not an Empire.
			return playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		}
	}

    public override void Unload()
	{
		base.Unload();

		worldController = null;
		if (playerControllerRepositoryService != null)
		{
			playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
		}
		playerControllerRepositoryService = null;
		renderStatistics.Clear();
	}

	public IEnumerable<RenderStatistics> Statistics
	{
		get { return renderStatistics.Values; }
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);

		// Checked after the base binding because the world controller is read from the technique.
		if (this.WorldViewTechnique == null)
		{
			throw new InvalidOperationException("Invalid null technique.");
		}

		worldController = this.WorldViewTechnique.WorldController;
				
		IGameService gameService = Services.GetService<IGameService>();
		playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
		// This subscription drives ReferenceEmpireChanged, and Releasing removes it.
		playerControllerRepositoryService.ActivePlayerControllerChange += PlayerControllerRepositoryService_ActivePlayerControllerChange;

		serviceContainer.AddService<IWorldViewStatisticsService>(this);
		yield break;
	}

	public RenderStatistics GetStatistics(global::Cyrotor.StaticString statisticName)
	{
		if (global::Cyrotor.StaticString.IsNullOrEmpty(statisticName))
		{
			throw new global::System.ArgumentNullException("statisticName");
		}

		// An unregistered name gives null, while an empty name throws.
		if (!renderStatistics.ContainsKey(statisticName))
		{
			return null;
		}

		return renderStatistics[statisticName];
	}

	public void RegisterStatistics(global::Cyrotor.StaticString statisticsName, float occupationPercent, float panoramic)
	{
		if (global::Cyrotor.StaticString.IsNullOrEmpty(statisticsName))
		{
			throw new global::System.ArgumentNullException("statisticsName");
		}

		// Registering an existing name reuses its entry and overwrites both values, so holders of
		// that object see the new figures.
		if (!renderStatistics.ContainsKey(statisticsName))
		{
			renderStatistics.Add(statisticsName, new RenderStatistics(statisticsName));
		}

		renderStatistics[statisticsName].OccupationPercent = occupationPercent;
		renderStatistics[statisticsName].Panoramic = panoramic;
	}

    protected override void Releasing()
	{
		worldController = null;
		renderStatistics.Clear();

		if (playerControllerRepositoryService != null)
		{
			playerControllerRepositoryService.ActivePlayerControllerChange -= PlayerControllerRepositoryService_ActivePlayerControllerChange;
			playerControllerRepositoryService = null;
		}

        base.Releasing();
	}
	
	// private

	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		if (ReferenceEmpireChanged != null)
		{
			// Listeners get null event args, so they must re-read ReferenceEmpire to find the new
			// empire.
			ReferenceEmpireChanged(this, null);
		}
	}
	
	public class RenderStatistics
	{
		public RenderStatistics(global::Cyrotor.StaticString statisticsName)
		{
			StatisticsName = statisticsName;
			OccupationPercent = 0.0f;
			Panoramic = 0.0f;
		}

		public float OccupationPercent
		{
			get;
			set;
		}

		public float Panoramic
		{
			get;
			set;
		}

		public global::Cyrotor.StaticString StatisticsName
		{
			get;
			private set;
		}
	}

	// Attributes
	private IPlayerControllerRepositoryService playerControllerRepositoryService = null;
	private WorldController worldController = null;
	/// <summary>
	/// Entries are added only by RegisterStatistics and are never removed one by one; they are only
	/// cleared.
	/// </summary>
	private readonly Dictionary<global::Cyrotor.StaticString, RenderStatistics> renderStatistics = new Dictionary<global::Cyrotor.StaticString, RenderStatistics>();
}
