/*
 * Shows the title of the quest whose marker is bound to the context entity, and hides the feature
 * when there is none. A Village context is resolved to its point of interest, and any other game
 * entity is used directly.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureQuestMarker : GuiPanelFeature
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Description;

	public override StaticString InternalName
	{
		get
		{
			return "QuestMarker";
		}
		protected set
		{
		}
	}

	protected override IEnumerator OnShow(params object[] parameters)
	{
		IQuestManagementService questManagementService = base.Game.Services.GetService<IQuestManagementService>();
		IQuestRepositoryService questRepositoryService = base.Game.Services.GetService<IQuestRepositoryService>();
		IPlayerControllerRepositoryService playerControllerRepositoryService = base.Game.Services.GetService<IPlayerControllerRepositoryService>();
		bool filled = false;
		IGameEntity boundTarget = null;
		if (this.context is Village)
		{
			boundTarget = (this.context as Village).PointOfInterest;
		}
		else if (this.context is IGameEntity)
		{
			boundTarget = (this.context as IGameEntity);
		}
		QuestMarker questMarker;
		Quest quest;
		GuiElement guiElement;
		// Each step must succeed before the next runs: a marker bound to the target's GUID, the
		// quest behind it, the quest sharing at least one empire bit with the active player's
		// empire, and a GUI element named after the quest definition.
		if (boundTarget != null && questManagementService.TryGetMarkerByBoundTargetGUID(boundTarget.GUID, out questMarker) && questRepositoryService.TryGetValue(questMarker.QuestGUID, out quest) && (quest.EmpireBits & playerControllerRepositoryService.ActivePlayerController.Empire.Bits) > 0 && base.GuiService.GuiPanelHelper.TryGetGuiElement(quest.QuestDefinition.Name, out guiElement))
		{
			filled = true;
			this.Description.Text = guiElement.Title;
		}
		yield return base.OnShow(parameters);
		// These are set after the base show has run, so they are the last values this method
		// applies when nothing matched.
		if (!filled)
		{
			this.Description.Text = string.Empty;
			base.AgeTransform.Visible = false;
		}
		yield break;
	}
}
