/*
 * Chooses each city's AI state from the AICityState database by the city's administration
 * speciality. Load uses the speciality when the database has it; otherwise it falls back to
 * "FirstSteps" and, when that state requires AMAS, applies the state's agent modifiers to this
 * city's agent group in the empire's resource layer. Afterwards it listens for speciality changes,
 * switching state and activating the entity, or deactivating it when no state matches. The
 * speciality is saved as an attribute, and Load depends on ReadXml having restored it first.
 */
using System;
using System.Collections;
using Cyrotor.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.AI.Amas;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;

public class AIEntity_City : AIEntity, IXmlSerializable
{
    private IDatabase<AICityState> aiCityStateDatabase;

    public AIEntity_City(Empire empire)
        : base(empire)
    {
    }
    public override void ReadXml(XmlReader reader)
    {
        // The saved speciality is set on the city before the base data, so Load sees it; City must
        // already be assigned.
        this.City.AdministrationSpeciality = (StaticString)reader.GetAttribute("PlayerCityState");
        base.ReadXml(reader);
    }

    /// <summary>
    /// Writes the Xml.
    /// </summary>
    public override void WriteXml(XmlWriter writer)
    {
        // The database is fetched here, so the lookup does not depend on Load having run first.
        aiCityStateDatabase = Databases.GetDatabase<AICityState>(false);
        if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality))
        {
            AICityState aiCityState = aiCityStateDatabase.GetValue(this.City.AdministrationSpeciality);
            // Only GUI-compliant states are written; for any other state, no attribute is written
            // at all.
            if (aiCityState != null && aiCityState.IsGuiCompliant)
            {
                writer.WriteAttributeString<StaticString>("PlayerCityState", this.City.AdministrationSpeciality);
            }
        }
        else
        {
            writer.WriteAttributeString<StaticString>("PlayerCityState", StaticString.Empty);  
        }
        base.WriteXml(writer);
    }

    public AICityState AICityState { get; private set; }

    public City City { get; set; }

    public Blackboard Blackboard
    {
        get { return this.AIPlayer.Blackboard; }
    }

    public IDatabase<AICityState> AiCityStateDatabase
    {
        get
        {
            return this.aiCityStateDatabase;
        }
    }

    public override IEnumerator Load()
    {
        this.aiCityStateDatabase = Databases.GetDatabase<AICityState>(false);
        // The speciality is used only when the database has it, and activates the entity as picking
        // it does (a governed city of a loaded game); an unknown speciality falls back to "FirstSteps".
        if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality) && this.aiCityStateDatabase.ContainsKey(City.AdministrationSpeciality))
        {
            this.AICityState = this.aiCityStateDatabase.GetValue(City.AdministrationSpeciality);
            this.Active = true;
        }
        else if (this.aiCityStateDatabase.ContainsKey(new StaticString("FirstSteps")))
        {
            this.AICityState = this.aiCityStateDatabase.GetValue(new StaticString("FirstSteps"));
            // Agent modifiers are applied only in this fallback branch; a known speciality applies
            // none here.
            if (this.AICityState.IsAmasRequired)
            {
                // This needs the AMAS entity to be registered on the player; a missing resource
                // layer or city group is skipped.
                AIEntity amasEntity = this.AIPlayer.GetEntity<AIEntity_Amas>();
                AILayer_ResourceAmas aiLayerResourceAmas = amasEntity.GetLayer<AILayer_ResourceAmas>();
                if (aiLayerResourceAmas != null)
                {
                    City city = this.City;
                    AgentGroup cityAgentGroup = aiLayerResourceAmas.GetCityAgentGroup(city);
                    if (cityAgentGroup != null)
                    {
                        aiLayerResourceAmas.ApplyAgentModifier(cityAgentGroup, this.AICityState.AgentModifiers);
                    }
                }
            }
        }

        // Subscribed after the first state is chosen, so later changes go through the handler;
        // Release removes the subscription.
        this.City.AdministrationSpecialityChange += City_AdministrationSpecialityChange;

        yield return base.Load();
    }

    public override void Release()
    {
        base.Release();
        if (this.City != null)
        {
            this.City.AdministrationSpecialityChange -= this.City_AdministrationSpecialityChange;
            this.City = null;
        }

        this.AICityState = null;
        this.aiCityStateDatabase = null;
    }

    /// <summary>
    /// A known speciality sets the state, activates the entity and runs the AI at once; an empty or
    /// unknown one clears the state and deactivates the entity.
    /// </summary>
    public void City_AdministrationSpecialityChange(object sender, EventArgs e)
    {
        if (!StaticString.IsNullOrEmpty(this.City.AdministrationSpeciality) && this.aiCityStateDatabase.ContainsKey(City.AdministrationSpeciality))
        {
            this.AICityState = this.aiCityStateDatabase.GetValue(City.AdministrationSpeciality);
            this.Active = true;
            this.RunAI();
        }
        else
        {
            this.AICityState = null;
            this.Active = false;
        }
    }

    protected override void RegisterLayers()
    {
        base.RegisterLayers();

        this.AddLayer(new AILayer_AmasCity());
        this.AddLayer(new AILayer_Population());
        this.AddLayer(new AILayer_Expansion());
        this.AddLayer(new AILayer_Production());
    }
}
