/*
 * Keeps a tree of named snapshots, each holding float values by key plus tags. Callers get or
 * create children through TakeSnapshot, Write values into them (either replacing or adding to what
 * is there) and read them back with TryRead. WriteXml emits the name and tags as attributes, then
 * a Properties element and a Snapshots element, each with a Count, and recurses into the children.
 * ReadXml consumes that same layout in the same order and rebuilds both dictionaries.
 */
using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

public class Snapshot : IXmlSerializable
{
    public enum WriteMode
    {
        Overwrite,
        Accumulate
    }

    /// <summary>
    /// Created on the first Write or by ReadXml, and stays null while the snapshot holds no values.
    /// </summary>
    private Dictionary<string, float> properties;

    /// <summary>
    /// Child snapshots keyed by their Name; null until the first child is created or loaded.
    /// </summary>
    private Dictionary<string, Snapshot> snapshots;
    public string Name
    {
        get;
        private set;
    }
    /// <summary>
    /// Only Write checks this flag, so TakeSnapshot and ReadXml still change a read-only snapshot.
    /// </summary>
    public bool IsReadOnly
    {
        get;
        set;
    }
    public IEnumerable<KeyValuePair<string, float>> KeyValuePairs
    {
        // Yields nothing, rather than failing, when no value has been written yet.
        get
        {
            if (this.properties != null)
            {
                using (Dictionary<string, float>.Enumerator enumerator = this.properties.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        KeyValuePair<string, float> current = enumerator.Current;
                        yield return current;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null, not an empty array, when there are no children, and each access copies the
    /// children into a new array.
    /// </summary>
    public Snapshot[] Snapshots
    {
        get
        {
            if (this.snapshots != null)
            {
                return this.snapshots.Values.ToArray<Snapshot>();
            }
            return null;
        }
    }
    public Tags Tags
    {
        get;
        set;
    }
    public Snapshot(string name)
    {
        this.Name = name;
        this.Tags = new Tags();
    }  

    /// <summary>
    /// Returns the existing child of that name, or creates and registers a new one, so repeated
    /// calls give the same instance. A null or empty name returns null and creates nothing.
    /// </summary>
    public Snapshot TakeSnapshot(string name)
    {
        Snapshot result = null;
        if (!string.IsNullOrEmpty(name))
        {
            if (this.snapshots != null)
            {
                if (this.snapshots.TryGetValue(name, out result))
                {
                    return result;
                }
            }
            else
            {
                this.snapshots = new Dictionary<string, Snapshot>();
            }
            result = new Snapshot(name);
            this.snapshots.Add(name, result);
        }
        return result;
    }

    public bool TryGetSnapshot(string name, out Snapshot snapshot)
    {
        if (!string.IsNullOrEmpty(name) && this.snapshots != null)
        {
            return this.snapshots.TryGetValue(name, out snapshot);
        }
        snapshot = null;
        return false;
    }

    /// <summary>
    /// Returns false with value 0 both for a null or empty name and for a key that is not stored.
    /// </summary>
    public bool TryRead(string localName, out float value)
    {
        if (string.IsNullOrEmpty(localName))
        {
            value = 0f;
            return false;
        }
        if (this.properties != null)
        {
            return this.properties.TryGetValue(localName, out value);
        }
        value = 0f;
        return false;
    }

    /// <summary>
    /// Does nothing for a null or empty name or when the snapshot is read-only.
    /// </summary>
    public void Write(string localName, float value, Snapshot.WriteMode writeMode = Snapshot.WriteMode.Overwrite)
    {
        if (string.IsNullOrEmpty(localName))
        {
            return;
        }
        if (this.IsReadOnly)
        {
            return;
        }
        if (this.properties == null)
        {
            this.properties = new Dictionary<string, float>();
        }
        // For an existing key, say "gold" at 5 with value 3, Overwrite stores 3 while Accumulate
        // reads 5 and stores 8. A new key is added as given, whatever the mode.
        if (this.properties.ContainsKey(localName))
        {
            switch (writeMode)
            {
                case WriteMode.Overwrite:
                    break;
                case WriteMode.Accumulate:
                    float storedValue;
                    if (this.TryRead(localName, out storedValue))
                    {
                        value += storedValue;
                    }
                    break;
                default:
                    this.properties[localName] = value;
                    return;
            }

            this.properties[localName] = value;
            return;
        }
        this.properties.Add(localName, value);
    }

    public void ReadXml(XmlReader reader)
    {
        // The snapshot's own attributes must be read before ReadStartElement moves past its
        // element.
        this.Name = reader.GetAttribute("Name");
        this.Tags = new Tags();
        string tagsText = reader.GetAttribute("Tags");
        if (!string.IsNullOrEmpty(tagsText))
        {
            this.Tags.ParseTags(tagsText);
        }
        reader.ReadStartElement();
        // Count sits on the Properties element, so it is read before entering it. Zero leaves
        // properties null, the same state as a snapshot never written to.
        int propertyCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Properties");
        this.properties = null;
        if (propertyCount > 0)
        {
            this.properties = new Dictionary<string, float>();
            for (int i = 0; i < propertyCount; i++)
            {
                // Key and Value come from the current Property element, and ReadStartElement then
                // steps past it to the next one. A repeated key makes Add throw.
                string key = reader.GetAttribute("Key");
                float propertyValue = reader.GetAttribute<float>("Value");
                this.properties.Add(key, propertyValue);
                reader.ReadStartElement("Property");
            }
        }
        reader.ReadEndElement("Properties");
        int snapshotCount = reader.GetAttribute<int>("Count");
        reader.ReadStartElement("Snapshots");
        this.snapshots = null;
        if (snapshotCount > 0)
        {
            this.snapshots = new Dictionary<string, Snapshot>();
            for (int j = 0; j < snapshotCount; j++)
            {
                // Each child is read by this same method recursively; null results are skipped,
                // and a repeated child name makes Add throw.
                Snapshot snapshot = reader.ReadElementSerializable<Snapshot>();
                if (snapshot != null)
                {
                    this.snapshots.Add(snapshot.Name, snapshot);
                }
            }
        }
        reader.ReadEndElement("Snapshots");
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("Name", this.Name);
        if (this.Tags != null)
        {
            string tagsText = this.Tags.ToString();
            if (!string.IsNullOrEmpty(tagsText))
            {
                writer.WriteAttributeString("Tags", tagsText);
            }
        }
        // Count is written even when it is zero, because ReadXml always reads it before the
        // element's content.
        writer.WriteStartElement("Properties");
        if (this.properties != null)
        {
            writer.WriteAttributeString<int>("Count", this.properties.Count);
            using (Dictionary<string, float>.Enumerator enumerator = this.properties.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, float> current = enumerator.Current;
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("Key", current.Key);
                    writer.WriteAttributeString("Value", current.Value);
                    writer.WriteEndElement();
                }
            }
        }
        else
        {
            writer.WriteAttributeString<int>("Count", 0);
        }
        writer.WriteEndElement();
        writer.WriteStartElement("Snapshots");
        if (this.Snapshots != null && this.Snapshots.Length != 0)
        {
            writer.WriteAttributeString<int>("Count", this.Snapshots.Length);
            for (int i = 0; i < this.Snapshots.Length; i++)
            {
                IXmlSerializable xmlSerializable = this.Snapshots[i];
                writer.WriteElementSerializable<IXmlSerializable>(ref xmlSerializable);
            }
        }
        else
        {
            writer.WriteAttributeString<int>("Count", 0);
        }
        writer.WriteEndElement();
    }
}
