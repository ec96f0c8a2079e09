/*
 * Holds the settings of one battle phase as read by XmlSerializer: a round count plus lists of
 * filters and modifiers. Each list is stored in XML as one delimited string, so the string-typed
 * properties are the only serialized form of the arrays. Their getters join the items with ';',
 * and their setters split on either ';' or ','.
 */
using System;
using System.Xml.Serialization;
using System.Text;

[Serializable]
public class BattlePhaseSimulation
{
    [XmlIgnore]
    public string[] Filters { get; private set; }

    [XmlIgnore]
    public string[] Modifiers { get; private set; }

    [XmlElement("NumberOfRounds")]
    public int NumberOfRounds { get; set; }

    [XmlElement("Filters")]
    public string XmlSerializableFilters
    {
        get
        {
            // A null array serializes as an empty element; for example, Filters {"A","B"} writes
            // "A;B".
            if (Filters != null)
            {
                StringBuilder filtersBuilder = new StringBuilder();
                for (int i = 0; i < Filters.Length; i++)
                {
                    filtersBuilder.Append(Filters[i]);
                    if (i < Filters.Length - 1)
                    {
                        // The separator is added only between items, so no separator trails the
                        // last item.
                        filtersBuilder.Append(BattlePhaseSimulation.elementSeparators[0]);
                    }
                }

                return filtersBuilder.ToString();
            }

            return string.Empty;
        }

        set
        {
            // Empty entries are dropped, so "A,,B;" reads back as {"A","B"}, and an empty string
            // gives an empty array rather than null.
            this.Filters = value.Split(BattlePhaseSimulation.elementSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [XmlElement("Modifiers")]
    public string XmlSerializableModifiers
    {
        get
        {
            if (Modifiers != null)
            {
                var filtersBuilder = new StringBuilder();
                for (int i = 0; i < Modifiers.Length; i++)
                {
                    filtersBuilder.Append(Modifiers[i]);
                    if (i < Modifiers.Length - 1)
                    {
                        filtersBuilder.Append(BattlePhaseSimulation.elementSeparators[0]);
                    }
                }

                return filtersBuilder.ToString();
            }

            return string.Empty;
        }

        set
        {
            this.Modifiers = value.Split(BattlePhaseSimulation.elementSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    /// <summary>
    /// Only the first separator is used when writing; both are accepted when reading.
    /// </summary>
    private static char[] elementSeparators = new char[] { ';', ',' };
}
