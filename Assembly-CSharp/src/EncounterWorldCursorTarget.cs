/*
 * Cursor target bound to the WorldEncounter component on the same object.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;

public class EncounterWorldCursorTarget : EntityWorldCursorTarget<WorldEncounter>
{
    public WorldEncounter WorldEncounter
    {
        get
        {
            return this.WorldEntity;
        }
    }
}
