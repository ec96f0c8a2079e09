/*
 * Opens pacification commanders for regions of the empire that need pacifying. Initialize must run
 * first, because it fetches the world positioning service whose region table GenerateNewCommander
 * indexes into. Each GenerateNewCommander call adds at most one commander, for the first listed
 * region that has none yet, and then renumbers every commander's priority by its list position.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections;
using System.Collections.Generic;

public class AILayer_Pacification : AILayerCommanderController
{
    #region Services
    private IWorldPositionningService worldPositionningService;
    #endregion

    public AILayer_Pacification()
        : base()
    {
    }

    /// <summary>
    /// The base layer is initialized first, and only then is the service taken from the running
    /// game's own service container.
    /// </summary>
    public override IEnumerator Initialize(AIEntity aiEntity)
    {
        yield return base.Initialize(aiEntity);

        IGameService gameService = Services.GetService<IGameService>();

        // Récupère les services.
        this.worldPositionningService = gameService.Game.Services.GetService<IWorldPositionningService>();
        this.AIEntity.RegisterPass(AIEntity.Passes.CreateLocalNeeds.ToString(), "AILayer_Pacification_CreateLocalNeedsPass", new AIEntity.AIAction(this.CreateLocalNeeds));
        this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Pacification_ExecuteNeedsPass", new AIEntity.AIAction(this.ExecuteNeeds));
    }

    public override void Release()
    {
        base.Release();

        this.worldPositionningService = null;
    }

    /// <summary>
    /// On peut avoir plusieurs Commander en Pacification car il peut y avoir plusieurs régions à défendre.
    /// </summary>
    protected override void GenerateNewCommander()
    {
        base.GenerateNewCommander();
        IIntelligenceAIHelper intelligenceAIHelper = AIScheduler.Services.GetService<IIntelligenceAIHelper>();
        AILayer_Strategy strategyLayer = this.AIEntity.GetLayer<AILayer_Strategy>();

        // Highest commander count at which a new one may still be added. With one city, 0 allows
        // one commander in all; with two or more cities, 1 allows two.
        int NumberOfMilitaryCenterMinus1 = 0;
        DepartmentOfTheInterior departmentOfTheInterior = this.AIEntity.Empire.GetAgency<DepartmentOfTheInterior>();
        if(departmentOfTheInterior.Cities.Count > 1)
        {
            NumberOfMilitaryCenterMinus1 = 1;
        }

        if (this.AICommanders.Count > NumberOfMilitaryCenterMinus1 || strategyLayer.IsCommanderDisable(AICommanderMissionDefinition.AICommanderCategory.Pacification))
            return;

        List<int> regionIndexes = null;
        if (intelligenceAIHelper.TryGetListOfRegionToPacify(this.AIEntity.Empire, out regionIndexes))
        {
            for (int i = 0; i < regionIndexes.Count; i++)
            {
                Region regionCandidate = this.worldPositionningService.World.Regions[regionIndexes[i]];

                // Skipping regions that already have a commander keeps this method from giving one
                // region two commanders.
                if (IsCommanderAssociatedToRegion(regionCandidate))
                    continue;

                // Ajoute un Commander chargé de la pacfication d'une région
                this.AddCommander(new AICommander_PacifyRegion
                {
                    AIPlayer = this.AIEntity.AIPlayer,
                    Empire = this.AIEntity.Empire,
                    RegionTarget = regionCandidate,
                    PacificationPriority = aiCommanders.Count + 1
                }, false);

                // Only one commander is added per call, even when more regions are free.
                break;
            }
        }


        // Runs even when nothing was added. It numbers priorities from 1 by list order, so three
        // commanders get 1, 2 and 3, which replaces the value set at creation.
        for (int i = 0; i < aiCommanders.Count; i++)
        {
            AICommander_PacifyRegion PacifyCmdr = aiCommanders[i] as AICommander_PacifyRegion;

            PacifyCmdr.PacificationPriority = i + 1;
        }
    }

    /// <summary>
    /// Scans the commanders one by one and compares each target with the candidate using ==. It
    /// returns false when there are no commanders.
    /// </summary>
    private bool IsCommanderAssociatedToRegion(Region regionCandidate)
    {
        for (int i = 0; i < this.AICommanders.Count; i++)
        {
            AICommander_PacifyRegion PacifyCmdr = this.AICommanders[i] as AICommander_PacifyRegion;

            if (PacifyCmdr.RegionTarget == regionCandidate)
                return true;
        }

        return false;
    }
}
