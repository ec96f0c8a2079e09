/*
 * Abstract base for diplomatic contract prerequisites. Subclasses implement Check against a
 * contract and its providing and receiving empires, and Inverted lets the XML negate the result.
 * Flags are held as an array but serialized as a single attribute string.
 */
using System;
using System.Text;
using System.Xml.Serialization;

public abstract class DiplomaticPrerequisite
{
    public DiplomaticPrerequisite()
    {
        this.Inverted = false;
    }

    #region Properties

    [XmlIgnore]
    public string[] Flags { get; set; }

    [XmlIgnore]
    public bool Inverted { get; private set; }

    #endregion

    #region Serialization Properties

    [XmlAttribute("Inverted")]
    public bool XmlSerializableInverted
    {
        get
        {
            return this.Inverted;
        }

        set
        {
            this.Inverted = value;
        }
    }

    [XmlAttribute("Flags")]
    public string XmlSerializableFlags
    {
        get
        {
            // Null or empty flags serialize as an empty string, which the setter reads back as an
            // empty array, not as null.
            if (this.Flags == null || this.Flags.Length == 0)
            {
                return string.Empty;
            }

            if (this.Flags.Length == 1)
            {
                return this.Flags[0];
            }

            // For example, flags {A, B} become A + Separators[0] + B, and the setter splits that
            // back into two entries.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.Flags.Length; i++)
            {
                sb.Append(this.Flags[i]);
                if (i < this.Flags.Length - 1)
                {
                    sb.Append(Cyrotor.StringHelper.Separators[0]);
                }
            }

            return sb.ToString();
        }

        set
        {
            // Splitting on every separator also accepts XML written with any one of them.
            this.Flags = string.IsNullOrEmpty(value) ? new string[0] : value.Split(Cyrotor.StringHelper.Separators);
        }
    }

    #endregion

    #region Public Methods

    public abstract bool Check(DiplomaticContract diplomaticContract, Empire empireWhichProvides, Empire empireWhichReceives);

    #endregion
}
