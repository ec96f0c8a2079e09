/*
 * Holds the empire-wide AMAS layers: it adds a resource-evaluation layer and a diplomacy layer
 * after the base layers and exposes the AI player's blackboard. City entities look up its resource
 * layer to tune their own agent groups.
 */
using System.Collections;

public class AIEntity_Amas : AIEntity
{
    public AIEntity_Amas(Empire empire)
        : base(empire)
    {
    }

    public Blackboard Blackboard
    {
        get { return this.AIPlayer.Blackboard; }
    }

    public override IEnumerator Initialize()
    {
        yield return base.Initialize();
    }

    public override IEnumerator Load()
    {
        yield return base.Load();
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();
        this.AddLayer(new AILayer_ResourceAmas());
        this.AddLayer(new AILayer_DiplomacyAmas());
    }
}
