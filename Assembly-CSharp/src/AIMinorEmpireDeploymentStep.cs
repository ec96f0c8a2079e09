/// <summary>
/// Holds one deployment phase of a minor empire: the spawn, attack, siege and roaming limits copied
/// from a definition, plus a duration that is randomized around the definition's base value. The
/// phase can be saved and restored through versioned XML attributes.
/// </summary>
public class AIMinorEmpireDeploymentStep : Cyrotor.Xml.Serialization.IXmlSerializable
{
    /// <summary>
    /// The constructor never sets this, so it stays 0 until a caller assigns it; ReadXml restores
    /// it from saved data.
    /// </summary>
    public int StartTurn;
    public AIMinorEmpireDeploymentStep(DeploymentStepDefinition definition)
    {
        this.Name = definition.Name;
        this.ArmySpawnAllowed = definition.ArmySpawnAllowed;
        this.ArmyAttackAllowed = definition.ArmyAttackAllowed;
        this.ArmyStayInRegion = definition.StayInRegion;
        this.CityAttackAllowed = definition.CityAttackAllowed;
        this.CitySiegeAllowed = definition.CitySiegeAllowed;
        this.CitySiegeDuration = definition.CitySiegeDuration;
        this.MaxArmyPerVillageModifier = definition.MaxArmyPerVillageModifier;
        this.MaxRoamingArmySize = definition.MaxRoamingArmySize;
        // A base duration of int.MaxValue is copied as it is and never scaled by the random
        // factor.
        if (definition.BaseDuration == 2147483647)
        {
            this.Duration = 2147483647;
            return;
        }
        System.Random random = new System.Random();
        // The factor is spread evenly over [1 - RandomRange, 1 + RandomRange), and the cast
        // truncates the result. For example, with RandomRange 0.5, NextDouble 0.75 and
        // BaseDuration 10, the factor is 0.5 + 0.5 * 1.5 = 1.25, giving 12.5, which truncates to
        // 12.
        float randomFactor = 1f - definition.RandomRange + definition.RandomRange * (2f * (float)random.NextDouble());
        this.Duration = (int)((float)definition.BaseDuration * randomFactor);
    }

    public Cyrotor.StaticString Name { get; private set; }
    public int Duration { get; private set; }
    public float MaxArmyPerVillageModifier { get; private set; }
    public bool ArmySpawnAllowed { get; private set; }
    public bool ArmyAttackAllowed { get; private set; }
    public bool ArmyStayInRegion { get; private set; }
    public bool CityAttackAllowed { get; private set; }
    public bool CitySiegeAllowed { get; private set; }
    public int CitySiegeDuration { get; private set; }
    /// <summary>
    /// This is the only property with a public setter, so callers can change it after construction,
    /// and WriteXml saves whatever value it holds at that point.
    /// </summary>
    public int MaxRoamingArmySize { get; set; }

    public void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // ArmyStayInRegion is read only from version 3 and ArmyAttackAllowed only from version 2.
        // With older data those two properties keep whatever values they already held.
        int version = reader.ReadVersionAttribute();
        this.Name = reader.GetAttribute<string>("Name");
        if (version >= 3)
        {
            this.ArmyStayInRegion = reader.GetAttribute<bool>("ArmyStayInRegion");
        }
        this.ArmySpawnAllowed = reader.GetAttribute<bool>("ArmySpawnAllowed");
        if (version >= 2)
        {
            this.ArmyAttackAllowed = reader.GetAttribute<bool>("ArmyAttackAllowed");
        }
        this.CityAttackAllowed = reader.GetAttribute<bool>("CityAttackAllowed");
        this.CitySiegeAllowed = reader.GetAttribute<bool>("CitySiegeAllowed");
        this.CitySiegeDuration = reader.GetAttribute<int>("CitySiegeDuration");
        this.MaxArmyPerVillageModifier = reader.GetAttribute<float>("MaxArmyPerVillageModifier");
        this.MaxRoamingArmySize = reader.GetAttribute<int>("MaxRoamingArmySize");
        this.Duration = reader.GetAttribute<int>("Duration");
        this.StartTurn = reader.GetAttribute<int>("StartTurn");
        // Every attribute is read while the reader still sits on this element; only then does
        // ReadStartElement move past it.
        reader.ReadStartElement();
    }

    public void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        // The version written is always 3, so both conditional blocks below always run. They
        // mirror the version checks in ReadXml.
        int value = writer.WriteVersionAttribute(3);
        writer.WriteAttributeString<string>("Name", this.Name);
        if (value >= 3)
        {
            writer.WriteAttributeString<bool>("ArmyStayInRegion", this.ArmyStayInRegion);
        }
        writer.WriteAttributeString<bool>("ArmySpawnAllowed", this.ArmySpawnAllowed);
        if (value >= 2)
        {
            writer.WriteAttributeString<bool>("ArmyAttackAllowed", this.ArmyAttackAllowed);
        }
        writer.WriteAttributeString<bool>("CityAttackAllowed", this.CityAttackAllowed);
        writer.WriteAttributeString<bool>("CitySiegeAllowed", this.CitySiegeAllowed);
        writer.WriteAttributeString<int>("CitySiegeDuration", this.CitySiegeDuration);
        writer.WriteAttributeString<float>("MaxArmyPerVillageModifier", this.MaxArmyPerVillageModifier);
        writer.WriteAttributeString<int>("MaxRoamingArmySize", this.MaxRoamingArmySize);
        writer.WriteAttributeString<int>("Duration", this.Duration);
        writer.WriteAttributeString<int>("StartTurn", this.StartTurn);
    }
}
