/*
 * State of the AI strategy state machine that holds its data definition and the turn it began.
 * Initialize binds it to the strategy layer, empire and definition and sets BeginTurn to -1. Begin
 * stamps the current game turn unless the plan came from a save, then registers itself as the AMAS
 * layer's current plan. Run asks the strategy layer to switch to the conflict plan whenever a war
 * is in progress. End sets BeginTurn to 0.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using XmlReader = Cyrotor.Xml.XmlReader;
using XmlWriter = Cyrotor.Xml.XmlWriter;

public class AIStrategicPlan : FiniteState, IXmlSerializable, IDatatableElement
{
    protected AILayer_Strategy layerStrategy;

    protected AIEntity_Empire aiEmpire;

    /// <summary>
    /// Set by ReadXml and cleared by Begin. It keeps Begin from overwriting the saved BeginTurn with the current
    /// turn after a load.
    /// </summary>
    private bool loadedFromSerialization;

    public AIStrategicPlan()
    {
        this.Name = StaticString.Empty;
    }

    /// <summary>
    /// Finalizer that only drops the references to the layer and empire.
    /// </summary>
    ~AIStrategicPlan()
    {
        this.layerStrategy = null;
        this.aiEmpire = null;
    }

    public StaticString Name { get; protected set; }

    public AIStrategicPlanDefinition Definition { get; set; }

    public int BeginTurn { get; set; }

    public virtual void Initialize(AILayer_Strategy strategy, AIEntity_Empire aiEmpire, AIStrategicPlanDefinition definition)
    {
        this.Definition = definition;
        this.layerStrategy = strategy;
        this.aiEmpire = aiEmpire;

        this.BeginTurn = -1;
    }

    public override void Begin(params object[] parameters)
    {
        base.Begin(parameters);

        if (!this.loadedFromSerialization)
        {
            var gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            var game = gameService.Game as Game;
            this.BeginTurn = game.Turn;
        }
        this.loadedFromSerialization = false;
        // Set the current plan
        var aiLayerAMAS = this.aiEmpire.GetLayer<AILayer_AmasEmpire>();
        aiLayerAMAS.ChangeAIStrategicPlan(this);
    }

    public virtual void Release()
    {
        this.Definition = null;
        this.layerStrategy = null;
        this.aiEmpire = null;
    }

    public override void Run()
    {
        base.Run();

        var layerWar = this.aiEmpire.GetLayer<AILayer_War>();
        // The conflict plan itself is excluded, so it does not post a change to itself on every
        // Run.
        if (!(this is AIStrategicPlan_Conflict)
            && layerWar.IsWarInProgres()
           )
        {
            this.layerStrategy.PostStateChange(typeof(AIStrategicPlan_Conflict), this);
        }
    }

    public override void End(bool abort)
    {
        base.End(abort);

        this.BeginTurn = 0;
    }

    public virtual void ReadXml(XmlReader reader)
    {
        // Marks the plan as loaded before Begin runs, so Begin keeps the BeginTurn read here.
        this.loadedFromSerialization = true;

        // BeginTurn is an attribute, so it is read before ReadStartElement moves into the element.
        this.BeginTurn = reader.GetAttribute<int>("BeginTurn");
        reader.ReadStartElement();
    }

    public virtual void WriteXml(XmlWriter writer)
    {
        // Only BeginTurn is saved. Definition and Name are not written here.
        writer.WriteAttributeString("BeginTurn", this.BeginTurn);
    }
}
