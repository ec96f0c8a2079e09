/*
 * Plain data record of one contender's units at a given phase and round, held in public fields
 * that callers fill in.
 */
using System.Collections.Generic;

public class ContenderSnapShot
{
    public int Phase;
    public int Round;
    public GameEntityGUID ContenderGUID;
    public List<UnitSnapShot> UnitSnapShots;

    public override string ToString()
    {
        string displayString = "ContenderSnapShot";
        displayString += "\nContenderGUID = " + this.ContenderGUID;
        displayString += "\nPhase = " + this.Phase;
        displayString += "\nRound = " + this.Round;

        // Each unit snapshot's text is appended directly, with no newline added between them here.
        for (int i = 0; i < UnitSnapShots.Count; i++)
        {
            displayString += UnitSnapShots[i].ToString();
        }
        return displayString;
    }
}
