/*
 * Holds a tooltip's title, its context object and the property names parsed from a comma-separated
 * string. A leading '!' on a name is stripped and recorded as an inversion flag for that position,
 * which IsPropertyInverted reports.
 */
using Cyrotor;
using System;

public class SimulationPropertyTooltipData
{
    /// <summary>
    /// Bit i marks property i as inverted. Only 32 bits exist, so index 32 shares bit 0.
    /// </summary>
    private int inverted;

    public SimulationPropertyTooltipData()
    {

    }

    /// <summary>
    /// For example, "A,!B" gives Properties [A, B] and sets inverted to 0b10, so
    /// IsPropertyInverted(1) returns true.
    /// </summary>
    public SimulationPropertyTooltipData(string title, string properties, IPropertyEffectFeatureProvider context)
    {
        this.Title = title;
        this.Context = context;
        string[] propertyNames = properties.Split(new char[]
        {
            ','
        });
        this.Properties = new StaticString[propertyNames.Length];
        for (int i = 0; i < propertyNames.Length; i++)
        {
            if (propertyNames[i][0] == '!')
            {
                this.inverted |= 1 << (i & 31);
                this.Properties[i] = (StaticString)propertyNames[i].Substring(1);
            }
            else
            {
                this.Properties[i] = (StaticString)propertyNames[i];
            }
        }
    }

    public string Title { get; set; }

    public StaticString[] Properties { get; set; }

    public IPropertyEffectFeatureProvider Context { get; set; }

    public bool IsPropertyInverted(int index)
    {
        // Bit 31 makes the value negative, so the masked value is compared against zero.
        return (this.inverted & 1 << index) != 0;
    }
}
