/*
 * A quest instruction that shows Message in the QuickWarningPanel for the local player when that
 * player's empire is among the quest's empires, using the same EmpireBits mask test as
 * QuestInstruction_Alert. Message round-trips as a string, and Execute returns true even when
 * nothing is shown.
 */
using System.IO;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using StaticString = Cyrotor.StaticString;
using Cyrotor.Unity.Gui;

public class QuestInstruction_ShowMessagePanel : QuestInstruction
{
	public QuestInstruction_ShowMessagePanel(StaticString message)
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
            if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && (quest.EmpireBits & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) != 0u)
            {
                // Show ignores text that is already on screen; otherwise it restarts the panel's
                // 3-second auto-hide.
                QuickWarningPanel.Show(Message);
            }
		}
		return true;
	}

	public override void Serialize(BinaryWriter writer)
	{
		writer.Write(Message);
	}
}
