/*
 * Carries the army GUID and quest objective for the objective-change event that
 * AILayer_QuestManager turns into a commander; both are set only in the constructor.
 */
using System;

public class ArmyObjectiveUpdatedEventArgs : EventArgs
{
    public ArmyObjectiveUpdatedEventArgs(GameEntityGUID armyGUID, QuestArmyObjective objective)
    {
        this.ArmyGUID = armyGUID;
        this.Objective = objective;
    }

    public GameEntityGUID ArmyGUID { get; private set; }
    public QuestArmyObjective Objective { get; private set; }
}
