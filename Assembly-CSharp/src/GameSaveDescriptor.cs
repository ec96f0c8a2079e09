/*
 * Describes a saved game by its title, turn, date, version and session details; Source and
 * SourceFileName are marked XmlIgnore and so stay out of the serialized descriptor.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


public class GameSaveDescriptor
{
    public GameSaveDescriptor()
    {
        this.GameSaveSessionDescriptor = new GameSaveSessionDescriptor();
        this.Source = null;
        this.SourceFileName = string.Empty;
    }

    public DateTime DateTime { get; set; }

    [XmlIgnore]
    public byte[] Source { get; set; }

    [XmlIgnore]
    public string SourceFileName { get; set; }

    public GameSaveSessionDescriptor GameSaveSessionDescriptor { get; set; }

    public string Title { get; set; }

    public int Turn { get; set; }

    public Cyrotor.Unity.Framework.Version Version { get; set; }
}
