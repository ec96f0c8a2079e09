using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;

namespace Cyrotor.Unity.Simulation
{
    /// <summary>
    /// A node of the simulation tree (an empire, a city, a unit...): its properties are computed from their base values
    /// and from the modifiers of the descriptors that it and its ancestors hold.
    /// </summary>
    /// <remarks>
    /// Holding a descriptor tags the object with the descriptor's name and gives it the properties the descriptor
    /// declares. <see cref="Refresh"/> recomputes the properties of the object and of all its descendants; until then
    /// <see cref="GetPropertyValue"/> reads the values of the last refresh.
    /// </remarks>
    public class SimulationObject : IXmlSerializable, IDisposable
    {
        private readonly List<SimulationObject> children = new List<SimulationObject>();

        public SimulationObject(StaticString name)
        {
            this.Name = name;
            this.Tags = new Tags();
            this.DescriptorHolders = new List<SimulationDescriptorHolder>();
            this.Properties = new SimulationPropertyCollection();
            this.ModifierForward = ModifierForwardType.TargetAndChildren;
        }

        #region Properties

        public StaticString Name { get; private set; }

        public SimulationObject Parent { get; private set; }

        /// <summary>
        /// Gets the children; change them through <see cref="AddChild"/> and <see cref="RemoveChild"/>.
        /// </summary>
        public List<SimulationObject> Children
        {
            get { return this.children; }
        }

        public Tags Tags { get; private set; }

        /// <summary>
        /// Gets or sets what the modifiers whose paths end on this object change: TargetAndChildren (the default) this
        /// object and its children; ChildrenOnly its children alone; All this object and all its descendants.
        /// </summary>
        public ModifierForwardType ModifierForward { get; set; }

        public List<SimulationDescriptorHolder> DescriptorHolders { get; private set; }

        public SimulationPropertyCollection Properties { get; private set; }

        internal SimulationObjectWrapper Wrapper { get; set; }

        /// <summary>
        /// Gets or sets the last refresh pass that recomputed this object.
        /// </summary>
        internal int RefreshPass { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Makes child a child of this object, taking it from its former parent.
        /// </summary>
        public void AddChild(SimulationObject child)
        {
            if (child == null || child.Parent == this)
            {
                return;
            }

            if (child.Parent != null)
            {
                child.Parent.RemoveChild(child);
            }

            this.children.Add(child);
            child.Parent = this;
        }

        public void RemoveChild(SimulationObject child)
        {
            if (child != null && this.children.Remove(child))
            {
                child.Parent = null;
            }
        }

        /// <summary>
        /// Adds a descriptor (a descriptor may be held more than once): the object takes its name as a tag and the
        /// properties it declares that it has not yet, at their base value.
        /// </summary>
        public void AddDescriptor(SimulationDescriptor descriptor)
        {
            this.DescriptorHolders.Add(new SimulationDescriptorHolder(descriptor, this));
            this.Tags.AddTag(descriptor.Name);
            for (int index = 0; index < descriptor.SimulationPropertyDescriptors.Length; index++)
            {
                SimulationPropertyDescriptor propertyDescriptor = descriptor.SimulationPropertyDescriptors[index];
                SimulationProperty property = this.Properties.Find(propertyDescriptor.Name);
                if (property == null)
                {
                    this.Properties.Add(new SimulationProperty(propertyDescriptor, propertyDescriptor.BaseValue));
                }
                else if (property.IsImplicit)
                {
                    property.PropertyDescriptor = propertyDescriptor;
                    property.IsImplicit = false;
                }
            }
        }

        /// <summary>
        /// Removes one holding of the descriptor of that name, and the tag and the declared properties that no other
        /// descriptor still gives; false if the object holds none.
        /// </summary>
        public bool RemoveDescriptor(SimulationDescriptor descriptor)
        {
            int index = this.DescriptorHolders.FindIndex(holder => holder.Descriptor.Name == descriptor.Name);
            if (index < 0)
            {
                return false;
            }

            this.DescriptorHolders.RemoveAt(index);
            if (!this.DescriptorHolders.Exists(holder => holder.Descriptor.Name == descriptor.Name))
            {
                this.Tags.RemoveTag(descriptor.Name);
            }

            foreach (SimulationPropertyDescriptor propertyDescriptor in descriptor.SimulationPropertyDescriptors)
            {
                if (!this.DescriptorHolders.Exists(holder => holder.Descriptor.SimulationPropertyDescriptors.Any(declared => declared.Name == propertyDescriptor.Name)))
                {
                    this.Properties.Remove(propertyDescriptor.Name);
                }
            }

            return true;
        }

        public void RemoveAllDescriptors()
        {
            while (this.DescriptorHolders.Count > 0)
            {
                this.RemoveDescriptor(this.DescriptorHolders[this.DescriptorHolders.Count - 1].Descriptor);
            }
        }

        /// <summary>
        /// Gets the name of the first held descriptor of that type, or an empty name.
        /// </summary>
        public StaticString GetDescriptorNameFromType(StaticString type)
        {
            SimulationDescriptorHolder holder = this.DescriptorHolders.Find(match => match.Descriptor.Type == type);
            return holder == null ? StaticString.Empty : holder.Descriptor.Name;
        }

        public bool ContainsProperty(StaticString name)
        {
            return this.Properties.Find(name) != null;
        }

        public SimulationProperty GetProperty(StaticString name)
        {
            return this.Properties.Find(name);
        }

        /// <summary>
        /// Gets the value of the property as the last refresh computed it; 0 if the object has no such property.
        /// </summary>
        public float GetPropertyValue(StaticString name)
        {
            SimulationProperty property = this.Properties.Find(name);
            return property == null ? 0f : property.Value;
        }

        public float GetPropertyBaseValue(StaticString name)
        {
            SimulationProperty property = this.Properties.Find(name);
            return property == null ? 0f : property.BaseValue;
        }

        /// <summary>
        /// Sets the base value of the property, which it makes if the object has none of that name.
        /// </summary>
        public void SetPropertyBaseValue(StaticString name, float value)
        {
            SimulationProperty property = this.Properties.Find(name);
            if (property == null)
            {
                this.Properties.Add(new SimulationProperty(new SimulationPropertyDescriptor { Name = name }, value) { IsImplicit = true });
            }
            else
            {
                property.BaseValue = value;
            }
        }

        /// <summary>
        /// Recomputes the properties of this object and its descendants; unless silent, their wrappers then raise
        /// Refreshed.
        /// </summary>
        public void Refresh(bool silent = false)
        {
            SimulationPropertyRefreshContext.GetContext().Refresh(this, silent);
        }

        /// <summary>
        /// Makes a lone copy whose properties have the current values of these as base values, with the same tags and
        /// no descriptor, parent or child.
        /// </summary>
        public SimulationObject DuplicateFlat(StaticString name)
        {
            SimulationObject duplicate = new SimulationObject(name);
            duplicate.ModifierForward = this.ModifierForward;
            duplicate.Tags.ParseTags(this.Tags.ToString());
            for (int index = 0; index < this.Properties.Count; index++)
            {
                SimulationProperty property = this.Properties.Data[index];
                duplicate.Properties.Add(new SimulationProperty(property.PropertyDescriptor, property.Value) { IsImplicit = property.IsImplicit });
            }

            return duplicate;
        }

        /// <summary>
        /// Takes the object out of the tree and drops its descriptors and properties.
        /// </summary>
        public void Dispose()
        {
            if (this.Parent != null)
            {
                this.Parent.RemoveChild(this);
            }

            while (this.children.Count > 0)
            {
                this.RemoveChild(this.children[0]);
            }

            this.DescriptorHolders.Clear();
            this.Properties = new SimulationPropertyCollection();
            this.Wrapper = null;
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads the name, the tags, the descriptors (found again in the SimulationDescriptor database; one the object
        /// already holds is not added twice) and the base values that <see cref="WriteXml"/> wrote.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            this.Name = reader.GetAttribute("Name");
            string tags = reader.GetAttribute("Tags");
            reader.ReadStartElement();
            IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
            while (reader.IsStartElement("Descriptor"))
            {
                SimulationDescriptor descriptor;
                string descriptorName = reader.ReadElementString("Descriptor");
                if (database != null && database.TryGetValue(descriptorName, out descriptor) && !this.DescriptorHolders.Exists(holder => holder.Descriptor.Name == descriptorName))
                {
                    this.AddDescriptor(descriptor);
                }
            }

            while (reader.IsStartElement("Property"))
            {
                this.SetPropertyBaseValue(reader.GetAttribute("Name"), reader.GetAttribute<float>("BaseValue"));
                reader.Skip();
            }

            this.Tags.ParseTags(tags);
        }

        /// <summary>
        /// Writes the name, the tags that no descriptor gives, the names of the descriptors and the base values.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            Tags tags = (Tags)this.Tags.ToString();
            this.DescriptorHolders.ForEach(holder => tags.RemoveTag(holder.Descriptor.Name));
            writer.WriteAttributeString("Tags", tags.ToString());
            foreach (SimulationDescriptorHolder holder in this.DescriptorHolders)
            {
                writer.WriteElementString("Descriptor", holder.Descriptor.Name);
            }

            for (int index = 0; index < this.Properties.Count; index++)
            {
                writer.WriteStartElement("Property");
                writer.WriteAttributeString("Name", this.Properties.Data[index].Name);
                writer.WriteAttributeString("BaseValue", this.Properties.Data[index].BaseValue);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
