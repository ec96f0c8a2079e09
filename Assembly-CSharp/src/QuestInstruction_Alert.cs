/*
 * A quest instruction that raises an alert event with Message for the local player, but only when
 * that player's empire takes part in the quest. Message round-trips as a string, and Execute
 * reports success whether or not an alert was raised.
 */
using System.IO;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using StaticString = Cyrotor.StaticString;

public class QuestInstruction_Alert : QuestInstruction
{
	public QuestInstruction_Alert(StaticString message)
	{
		Message = message;
	}

	public string Message { get; set; }

	public override void Deserialize(BinaryReader reader)
	{
		Message = reader.ReadString();
	}

	public override bool Execute(Quest quest)
	{
		if (!StaticString.IsNullOrEmpty(Message))
		{
			IGameService service = Services.GetService<IGameService>();
			IPlayerControllerRepositoryService playerControllerRepositoryService = service.Game.Services.GetService<IPlayerControllerRepositoryService>();
			// EmpireBits and the empire's Bits are bit masks, and a non-zero AND means the active
			// player's empire is one of the quest's empires; for example, 0b0101 AND 0b0100 gives
			// 0b0100, so the alert is sent.
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && (quest.EmpireBits & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) != 0u)
			{
				IEventService eventService = Services.GetService<IEventService>();
				if (eventService != null)
				{
					EventAlert e = new EventAlert((Empire)playerControllerRepositoryService.ActivePlayerController.Empire, Message);
					eventService.Notify(e);
				}
			}
		}
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(Message);
	}
}
