/*
 * Holds gameplay display switches: hex grid and FIDS-everywhere as public fields, and fog of war,
 * strategic and luxury resource visibility, and enhanced visibility behind properties, with fog of
 * war on by default.
 */
using UnityEngine;
using Cyrotor;

public class GameplayGraphicOptions
{
    private bool neverHideStratAndLuxuryResource;

    private bool displayEnhanceVisibility;

    public bool DisplayHexaGrid;

    public bool DisplayFidsEverywhere;

    private bool displayFogOfWar = true;

    public bool EnableFogOfWar
    {
        get
        {
            return this.displayFogOfWar;
        }
        set
        {
            // The value is only stored when it differs; nothing else happens on a change, and the
            // other two setters do the same.
            if (this.displayFogOfWar != value)
            {
                this.displayFogOfWar = value;
            }
        }
    }

    public bool NeverHideStratAndLuxuryResource
    {
        get
        {
            return this.neverHideStratAndLuxuryResource;
        }
        set
        {
            if (this.neverHideStratAndLuxuryResource != value)
            {
                this.neverHideStratAndLuxuryResource = value;
            }
        }
    }

    public bool EnableEnhanceVisibility
    {
        get
        {
            return this.displayEnhanceVisibility;
        }
        set
        {
            if (this.displayEnhanceVisibility != value)
            {
                this.displayEnhanceVisibility = value;
            }
        }
    }
}
