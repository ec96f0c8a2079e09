/*
 * Keeps at most one exploration commander, sent to the first listed region that no commander
 * targets. The region list comes from the intelligence helper for an exploration ratio of 0.7.
 * GenerateNewCommander does nothing while any commander exists or while the strategy layer
 * disables exploration commanders. Otherwise it maps the returned region indices into the world's
 * region array.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class AILayer_Exploration : AILayerCommanderController
{
	private float explorationRatioToReach = 0.7f;

    // Constructors
    public AILayer_Exploration()
    {
    }

	// Methods
	public override IEnumerator Initialize(AIEntity aiEntity)
	{
		yield return base.Initialize(aiEntity);
		base.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Exploration_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds), new StaticString[0]);
		base.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Exploration_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds), new StaticString[0]);
		yield break;
	}

	protected override void GenerateNewCommander()
	{
		base.GenerateNewCommander();
        IIntelligenceAIHelper IIntelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
		AILayer_Strategy aILayer_Strategy = base.AIEntity.GetLayer<AILayer_Strategy>();
		// Any existing commander blocks creation, so a new exploration target is only chosen once
		// the previous commander is gone.
		if(this.AICommanders.Count > 0 || aILayer_Strategy.IsCommanderDisable(AICommanderMissionDefinition.AICommanderCategory.Exploration))
		{
			return;
		}
		List<int> regionIndices = null;
		if(IIntelligenceAIHelper.TryGetListOfRegionToExplore(base.AIEntity.Empire, this.explorationRatioToReach, out regionIndices))
		{
            IGameService gameService = Services.GetService<IGameService>();
            IWorldPositionningService worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
			for(int i = 0; i < regionIndices.Count; i++)
			{
				// The list holds indices into World.Regions, not region objects.
				Region region = worldPositionningService.World.Regions[regionIndices[i]];
				if(!this.IsCommanderAssociatedToRegion(region))
				{
					AddCommander(new AICommander_Exploration
                    {
                        AIPlayer = base.AIEntity.AIPlayer,
                        Empire = base.AIEntity.Empire,
                        RegionTarget = region
                    }, false);
					// Stopping after one commander, together with the Count check above, keeps a
					// single exploration commander alive.
					return;
				}
			}
		}
	}

    /// <summary>
    /// Compares regions by reference. Every commander in this layer is treated as an
    /// AICommander_Exploration, since only those are added here.
    /// </summary>
    private bool IsCommanderAssociatedToRegion(Region regionCandidate)
	{
		for(int i = 0; i < this.AICommanders.Count; i++)
		{
            AICommander_Exploration commander = this.AICommanders[i] as AICommander_Exploration;
            if(commander.RegionTarget == regionCandidate)
			{
				return true;
			}
		}
		return false;
	}	
}
