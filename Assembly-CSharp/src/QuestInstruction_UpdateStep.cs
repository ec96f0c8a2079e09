/*
 * A quest instruction that sets one step's state and applies its rewards. Entering InProgress sets
 * the Hidden flag of that step's rewards to HideRewards. Entering Completed grants every
 * allocatable droppable in that step's rewards to each empire flagged in the quest's EmpireBits.
 * Any other state only records the step state, and an out-of-range step number changes nothing and
 * returns false.
 */
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class QuestInstruction_UpdateStep : QuestInstruction
{
	public QuestInstruction_UpdateStep(int stepNumber, QuestState state, bool hideRewards)
	{
		StepNumber = stepNumber;
		State = state;
		HideRewards = hideRewards;
	}

	public QuestState State { get; set; }

	public int StepNumber { get; set; }

	public bool HideRewards { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		StepNumber = reader.ReadInt32();
		State = (QuestState)reader.ReadInt32();
		HideRewards = reader.ReadBoolean();
	}

	public override bool Execute(Quest quest)
	{
		// StepNumber must be a valid index into StepStates; a negative or too large value returns
		// false.
		if (StepNumber >= 0 && StepNumber < quest.StepStates.Length)
		{
			quest.StepStates[StepNumber] = State;
			switch (State)
			{
				case QuestState.InProgress:
					if (quest.QuestRewards != null)
					{
						var matchingRewards = quest.QuestRewards.Where(reward => reward.StepNumber == StepNumber);
						foreach (var match in matchingRewards)
						{
							match.Hidden = HideRewards;
						}
					}
					break;
				case QuestState.Completed:
					if (quest.QuestRewards != null)
					{
						// A missing game, repository or player-controller service ends the switch
						// without granting rewards, but the instruction still returns true.
						IGameService service = Services.GetService<IGameService>();
						if (service == null)
						{
							break;
						}
						IGameEntityRepositoryService gameEntityRepositoryService = service.Game.Services.GetService<IGameEntityRepositoryService>();
						if (gameEntityRepositoryService == null)
						{
							break;
						}
						IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
						if (playerControllerRepositoryService == null)
						{
							break;
						}
						var matchingRewards = quest.QuestRewards.Where(reward => reward.StepNumber == StepNumber);
                        foreach (var match in matchingRewards)
                        {
                            if (match.Droppables == null)
                            {
                                continue;
                            }
                            for (int i = 0; i < match.Droppables.Length; ++i)
                            {
                                if (match.Droppables[i] == null)
                                {
                                    continue;
                                }
                                // Droppables that do not implement IDroppableWithRewardAllocation
                                // are skipped; a hero or resource droppable posts its order or
                                // transfers its resources here.
                                var allocatableDroppable = match.Droppables[i] as IDroppableWithRewardAllocation;
                                if (allocatableDroppable != null)
                                {
                                    // Each of the 32 bits of EmpireBits maps to the empire at that
                                    // index; for example, EmpireBits 0b0110 grants the reward to
                                    // empires 1 and 2.
                                    for (int j = 0; j < 32; ++j)
                                    {
                                        if ((quest.EmpireBits & 1 << j) == 0)
                                        {
                                            continue;
                                        }
                                        // An exception while fetching or rewarding one empire is
                                        // caught, so the remaining bits and droppables are still
                                        // processed.
                                        try
                                        {
                                            Empire empire = (service.Game as Game).Empires[j];
                                            allocatableDroppable.AllocateRewardTo(empire, new object[0]);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
					}
					break;
			}
			return true;
		}
		return false;
	}

	public override void Serialize(BinaryWriter writer)
	{
		// Written in the order Deserialize reads: step number, state as an int, then the hide
		// flag.
		writer.Write(StepNumber);
		writer.Write((int)State);
		writer.Write(HideRewards);
	}
}
