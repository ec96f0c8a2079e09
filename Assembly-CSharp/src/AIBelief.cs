/*
 * Holds an AI's memory of one game entity: its GUID, owner, empire and region indices, and a
 * persistance count. Each Update lowers the count until it reaches zero, and then IsDeprecated
 * reports the record as stale. Equality and hashing use the GUID alone, and the XML methods carry
 * the same fields as attributes.
 */
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using Cyrotor;

public class AIBelief : IXmlSerializable
{
    /// <summary>
    /// Updates remaining before the record is stale.
    /// </summary>
    protected int persistance;

    protected GameEntityGUID guid;

    public AIBelief()
    {
        // Starting at 1 means one Update call deprecates a default record.
        this.persistance = 1;
        this.Guid = GameEntityGUID.Zero;
        this.EmpireIndex = 0;
        this.RegionIndex = 0;
    }

    /// <summary>
    /// regionIndex comes before empireIndex in the parameter list, the reverse of the property
    /// order.
    /// </summary>
    public AIBelief(GameEntityGUID guid, int persistance, int indexOfEmpireOwner, int regionIndex, int empireIndex)
    {
        this.Guid = guid;
        this.persistance = persistance;
        this.EmpireOwner = indexOfEmpireOwner;
        this.EmpireIndex = empireIndex;
        this.RegionIndex = regionIndex;
    }

    ~AIBelief()
    { }

    public GameEntityGUID Guid
    {
        get
        {
            return this.guid;
        }

        private set
        {
            this.guid = value;
        }
    }

    public int EmpireOwner
    {
        get;
        private set;
    }

    public int EmpireIndex
    {
        get;
        private set;
    }

    public int RegionIndex
    {
        get;
        private set;
    }

    public void Update()
    {
        // Stops at zero: from 2, two calls give 1 and then 0, and further calls leave it at 0.
        this.persistance = this.persistance == 0 ? 0 : --this.persistance;
    }

    public bool IsDeprecated()
    {
        return this.persistance == 0;
    }

    /// <summary>
    /// Records with the same GUID are equal even when their counts or indices differ.
    /// </summary>
    public override bool Equals(object obj)
    {
        AIBelief temp = obj as AIBelief;
        if (temp == null)
            return false;

        return this.Guid.Equals(temp.Guid);
    }

    public override int GetHashCode()
    {
        return this.Guid.GetHashCode();
    }

    public virtual void ReadXml(Cyrotor.Xml.XmlReader reader)
    {
        // Attributes are read before ReadStartElement, while the reader is still on the element
        // that holds them.
        this.persistance = reader.GetAttribute<int>("Persistance");
        this.EmpireOwner = reader.GetAttribute<int>("EmpireOwner");
        this.Guid = (GameEntityGUID)reader.GetAttribute<UInt64>("Guid");
        this.EmpireIndex = reader.GetAttribute<int>("EmpireIndex");
        this.RegionIndex = reader.GetAttribute<int>("RegionIndex");
        reader.ReadStartElement();
    }

    public virtual void WriteXml(Cyrotor.Xml.XmlWriter writer)
    {
        writer.WriteAttributeString<string>("AssemblyQualifiedName", this.GetType().AssemblyQualifiedName);
        writer.WriteAttributeString<int>("Persistance", this.persistance);
        writer.WriteAttributeString<int>("EmpireOwner", this.EmpireOwner);
        // The GUID is stored as its UInt64 value, which ReadXml casts back.
        writer.WriteAttributeString<UInt64>("Guid", (UInt64)this.Guid);
        writer.WriteAttributeString<int>("EmpireIndex", this.EmpireIndex);
        writer.WriteAttributeString<int>("RegionIndex", this.RegionIndex);
    }
}
