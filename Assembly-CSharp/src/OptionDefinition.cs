/*
 * Data-table element describing one selectable option and its list of item choices, loaded from
 * XML. Category, SubCategory and DefaultName are hidden from XML and exposed through string
 * wrapper attributes. Default picks the item matching DefaultName, or the first item when no name
 * is given. RegistryPath returns Name here, and subclasses put a prefix in front of it.
 */
#region Using Directives
using Cyrotor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
#endregion

/// <summary>
/// Describes a representable <see cref="OptionDefinition"/> for a generic designer to use.
/// </summary>
public class OptionDefinition : DatatableElement {
    #region Embedded Classes
    /// <summary>
    /// One selectable choice of the option, with optional key/value pairs read from repeated
    /// KeyValuePair elements.
    /// </summary>
    public class ItemDefinition : DatatableElement {
        /// <summary>
        /// Pair whose key comes from an XML attribute and whose value comes from the element's
        /// text.
        /// </summary>
        public class KeyValuePair {

            #region Properties
            [XmlAttribute("Key")]
            public string Key {
                get;
                set;
            }

            [XmlText]
            public string Value {
                get;
                set;
            }
            #endregion
        }
        #region Properties
        [XmlElement(ElementName = "KeyValuePair", Type = typeof(KeyValuePair))]
        public KeyValuePair[] KeyValuePairs {
            get;
            set;
        }
        #endregion

        #region Constructors
        public ItemDefinition() {
        }
        #endregion
    }
    #endregion

    #region Fields
    private Tags tags;
    #endregion

    #region Properties
    [XmlIgnore]
    public bool IsAdvanced {
        get {
            // Relies on the Tags getter, which never returns null, so an option with no tags is
            // simply not advanced.
            return this.Tags.Contains(GameOptionDefinition.Advanced);
        }
    }

    [XmlIgnore]
    public string Category { get; set; }

    [XmlIgnore]
    public string SubCategory { get; set; }

    [XmlIgnore]
    public ItemDefinition Default {
        get {
            if (this.ItemDefinitions == null)
                return null;

            // When a default name is set, the first item with that name is returned, or null if
            // none matches.
            if (!StaticString.IsNullOrEmpty(this.DefaultName))
                return this.ItemDefinitions.FirstOrDefault(iterator => iterator.Name == this.DefaultName);

            // With no default name, the first item is the default.
            return this.ItemDefinitions[0];
        }
    }

    [XmlIgnore]
    public StaticString DefaultName {
        get;
        protected set;
    }

    [XmlElement(ElementName = "ItemDefinition", Type = typeof(ItemDefinition))]
    public ItemDefinition[] ItemDefinitions {
        get;
        set;
    }

    [XmlElement]
    public Tags Tags {
        get {
            // A missing Tags element is replaced on first access with an empty Tags, so readers
            // never receive null.
            if (tags == null)
                tags = new Tags();
            return tags;
        }
        set {
            this.tags = value;
        }
    }

    /// <summary>
    /// The XML serializer reads and writes Category through this attribute, while Category itself
    /// is ignored.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory {
        get {
            return this.Category;
        }
        set {
            this.Category = value;
        }
    }
    [XmlAttribute("SubCategory")]
    public string XmlSerializableSubCategory {
        get {
            return this.SubCategory;
        }
        set {
            this.SubCategory = value;
        }
    }
    /// <summary>
    /// This string wrapper lets XML set DefaultName, whose own setter is protected, from a plain
    /// attribute.
    /// </summary>
    [XmlAttribute("Default")]
    public string XmlSerializableDefaultName {
        get {
            return this.DefaultName;
        }
        set {
            this.DefaultName = value;
        }
    }
    /// <summary>
    /// The base class uses the bare name, and derived definitions add their own prefix.
    /// </summary>
    [XmlIgnore]
    public virtual string RegistryPath {
        get {
            return Name;
        }
    }
    #endregion
}
