/// <summary>
/// The AI entity of a major empire as a whole: it holds the empire layers (strategy, AMAS plan, accounts,
/// attitude, research, economy, diplomacy, the answer to proposed contracts, war, military, colonization, exploration, pacification, unit design, army recruitment),
/// after its encounter layer (as the lesser empires' entity). The strategy layer's passes run before the layers that read
/// its plan.
/// </summary>
public class AIEntity_Empire : AIEntity
{
	public AIEntity_Empire(MajorEmpire majorEmpire)
		: base(majorEmpire)
	{
	}

	protected override void RegisterLayers()
	{
		base.RegisterLayers();
		this.AddLayer(new AILayer_Encounter());
		this.AddLayer(new AILayer_Strategy());
		this.AddLayer(new AILayer_AmasEmpire());
		this.AddLayer(new AILayer_AccountManager());
		this.AddLayer(new AILayer_Research());
		this.AddLayer(new AILayer_Attitude());
		this.AddLayer(new AILayer_Economy());
		this.AddLayer(new AILayer_Diplomacy());
		this.AddLayer(new AILayer_DiplomaticContractAnswer());
		this.AddLayer(new AILayer_War());
		this.AddLayer(new AILayer_Military());
		this.AddLayer(new AILayer_Colonization());
		this.AddLayer(new AILayer_Exploration());
		this.AddLayer(new AILayer_Pacification());
		this.AddLayer(new AILayer_UnitDesigner());
		this.AddLayer(new AILayer_ArmyRecruitment());
	}
}
