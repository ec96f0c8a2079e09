/*
 * Describes what a quest asks an army to do: a behaviour name, a target given as an entity GUID,
 * an empire index or a world position, and an integer parameter. It is written and read both as
 * binary, through Serialize and Deserialize, and as XML, through WriteXml and ReadXml, and each
 * pair must keep the same field order. Quest missions use a shared Invalid instance, with all
 * targets unset, as a placeholder.
 */
using System;                                          // Line: 1
using System.IO;                                       // Line: 2
using System.Xml.Serialization;                        // Line: 3
using Cyrotor;                                       // Line: 4
using Cyrotor.Xml;                                   // Line: 5
using Cyrotor.Xml.Serialization;                     // Line: 6
using IXmlSerializable = Cyrotor.Xml.Serialization.IXmlSerializable;

public class QuestArmyObjective : IXmlSerializable     // Line: 8
{                                                      // Line: 9
	/// <summary>
	/// One instance shared by every holder; because the field is not readonly and the properties
	/// have setters, changing it affects every mission that references it.
	/// </summary>
	public static QuestArmyObjective Invalid = new QuestArmyObjective(); // Line: 11

	[XmlElement]                                   // Line: 12
	public GameEntityGUID TargetGUID               // Line: 13
	{                                              // Line: 14
		get;                                   // Line: 15
		set;                                   // Line: 16
	}                                              // Line: 17

	[XmlElement]                                   // Line: 18
	public WorldPosition TargetPosition            // Line: 19
	{                                              // Line: 20
		get;                                   // Line: 21
		set;                                   // Line: 22
	}                                              // Line: 23

	[XmlElement]                                   // Line: 24
	public int TargetEmpireIndex                   // Line: 25
	{                                              // Line: 26
		get;                                   // Line: 27
		set;                                   // Line: 28
	}                                              // Line: 29

	[XmlElement]                                   // Line: 30
	public string BehaviourName                    // Line: 31
	{                                              // Line: 32
		get;                                   // Line: 33
		set;                                   // Line: 34
	}                                              // Line: 35

	[XmlElement]                                   // Line: 36
	public int Parameter                           // Line: 37
	{                                              // Line: 38
		get;                                   // Line: 39
		set;                                   // Line: 40
	}                                              // Line: 41

	public bool IsValid                            // Line: 43
	{                                              // Line: 44
		get                                    // Line: 45
		{                                      // Line: 46
			// Requires a non-empty BehaviourName and at least one target among GUID, empire index
			// and position; a default instance still has the non-empty "INVALID" name, so its
			// validity depends on the targets alone.
			return !string.IsNullOrEmpty(this.BehaviourName) && (this.TargetGUID.IsValid || this.TargetEmpireIndex != -1 || this.TargetPosition.IsValid);// Line: 49
		}                                      // Line: 52
	}                                              // Line: 53

	public QuestArmyObjective()                    // Line: 55
	{                                              // Line: 56
		// The defaults mark the other targets as unset: empire index -1, an invalid position, and
		// a parameter of -1.
		this.TargetGUID = GameEntityGUID.Zero; // Line: 57
		this.TargetPosition = WorldPosition.Invalid;// Line: 58
		this.TargetEmpireIndex = -1;           // Line: 59
		this.BehaviourName = "INVALID";        // Line: 60
		this.Parameter = -1;                   // Line: 61
	}                                              // Line: 62

	public void Deserialize(BinaryReader reader)   // Line: 64
	{                                              // Line: 65
		// Binary layout: the GUID as an unsigned 64-bit value, then empire index, behaviour
		// string, parameter, and finally the position; Serialize writes the same sequence.
		this.TargetGUID = (GameEntityGUID)reader.ReadUInt64(); // Line: 66
		this.TargetEmpireIndex = reader.ReadInt32();// Line: 67
		// BinaryReader.ReadString expects the length-prefixed format that
		// BinaryWriter.Write(string) produces.
		this.BehaviourName = reader.ReadString();// Line: 68
		this.Parameter = reader.ReadInt32();   // Line: 69
		// WorldPosition is a value type: the position is read into a copy, which is then set.
		WorldPosition targetPosition = WorldPosition.Invalid;
		targetPosition.Deserialize(reader);// Line: 70
		this.TargetPosition = targetPosition;
	}                                              // Line: 71

	public void Serialize(BinaryWriter writer)     // Line: 73
	{                                              // Line: 74
		// Any change to this order must be mirrored in Deserialize, or saved data is misread.
		writer.Write((ulong)this.TargetGUID);  // Line: 75
		writer.Write(this.TargetEmpireIndex);  // Line: 76
		// BinaryWriter.Write throws ArgumentNullException if BehaviourName is null.
		writer.Write(this.BehaviourName);      // Line: 77
		writer.Write(this.Parameter);          // Line: 78
		this.TargetPosition.Serialize(writer); // Line: 79
	}                                              // Line: 80

	public override string ToString()               // Line: 82
	{                                               // Line: 83
		// The position is shown as "None" when invalid, and otherwise by its own ToString.
		return string.Format("Behaviour: {0}, Target GUID: {1}, Target Empire: {2}, Target Position: {3}, Parameter: {4}", new object[]// Line: 84
		{                                       // Line: 84
			this.BehaviourName,             // Line: 85
			this.TargetGUID,                // Line: 85
			this.TargetEmpireIndex,         // Line: 85
			(!this.TargetPosition.IsValid) ? "None" : this.TargetPosition.ToString(),// Line: 85
			this.Parameter                  // Line: 85
		});                                     // Line: 84
	}                                               // Line: 90

	public void ReadXml(XmlReader reader)           // Line: 92
	{                                               // Line: 93
		// All four attributes are read while the reader is still on the element's start tag;
		// ReadStartElement then moves inside, to the TargetPosition child.
		this.BehaviourName = reader.GetAttribute<string>("Behaviour");// Line: 94
		this.TargetEmpireIndex = reader.GetAttribute<int>("TargetEmpireIndex");// Line: 95
		this.TargetGUID = (GameEntityGUID)reader.GetAttribute<ulong>("TargetGUID");// Line: 96
		this.Parameter = reader.GetAttribute<int>("Parameter");// Line: 97
		reader.ReadStartElement();              // Line: 98
		// The position is the only child element read here; whatever follows it is left for the
		// caller to consume.
		this.TargetPosition = reader.ReadElementSerializable<WorldPosition>("TargetPosition");// Line: 99
	}                                               // Line: 100

	public void WriteXml(XmlWriter writer)          // Line: 102
	{                                               // Line: 103
		// Attributes are written before the child element, as XmlWriter requires, and under the
		// names ReadXml expects.
		writer.WriteAttributeString("Behaviour", this.BehaviourName);// Line: 104
		writer.WriteAttributeString<int>("TargetEmpireIndex", this.TargetEmpireIndex);// Line: 105
		writer.WriteAttributeString<GameEntityGUID>("TargetGUID", this.TargetGUID);// Line: 106
		writer.WriteAttributeString<int>("Parameter", this.Parameter);// Line: 107
		// Boxing the WorldPosition into an IXmlSerializable variable lets it be passed by ref to
		// WriteElementSerializable.
		IXmlSerializable member = this.TargetPosition; // Line: 108
		writer.WriteElementSerializable<IXmlSerializable>("TargetPosition", ref member);// Line: 109
	}                                               // Line: 110
}                                                       // Line: 111
