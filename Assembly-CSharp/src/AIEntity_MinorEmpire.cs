/// <summary>
/// Runs computer control for a minor empire by adding four behaviour layers after the base entity's
/// own, then reporting the current threat level and deployment step read from two of them.
/// Initialize looks up the running game after base initialization, and Release drops it again, so
/// Turn can only be read between those two calls.
/// </summary>
public class AIEntity_MinorEmpire : AIEntity
{
    private Game game;

    public AIEntity_MinorEmpire(Empire empire) : base(empire)
    {
    }

    public int Turn
    {
        get
        {
            return game.Turn;
        }
    }

    public MinorEmpire MinorEmpire
    {
        get
        {
            return this.Empire as MinorEmpire;
        }
    }

    public override System.Collections.IEnumerator Initialize()
    {
        yield return base.Initialize();
        Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
        this.game = (gameService.Game as Game);
        yield break;
    }

    public AIMinorEmpireDefCon GetThreatLevel()
    {
        return this.GetLayer<AILayer_Defcon>().CurrentThreatLevel;
    }

    public AIMinorEmpireDeploymentStep GetDeploymentStep()
    {
        return this.GetLayer<AILayer_Roaming>().CurrentDeploymentStep;
    }

    public override void Release()
    {
        this.game = null;
        base.Release();
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();
        // The order here sets the order in which layers are added; GetThreatLevel and
        // GetDeploymentStep depend on the defcon and roaming layers being among them.
        this.AddLayer(new AILayer_Defcon());
        this.AddLayer(new AILayer_Roaming());
        this.AddLayer(new AILayer_UnitProduction());
        this.AddLayer(new AILayer_Encounter());
    }
}
