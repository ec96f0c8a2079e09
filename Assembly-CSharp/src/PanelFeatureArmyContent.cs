/*
 * Fills the army tooltip section. When the shown context is an Army, it labels the army as the
 * active player's own, friendly or enemy, and prints its standard unit count; any other context
 * blanks both labels. The player's empire is fetched through the game's player controller
 * repository service each time the section is shown.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureArmyContent : GuiPanelFeature
{
    public AgePrimitiveLabel ArmySideLabel;

    public AgePrimitiveLabel UnitsCountLabel;

    public override StaticString InternalName
    {
        get
        {
            return "ArmyContent";
        }
        protected set
        {
        }
    }

    protected override IEnumerator OnShow(params object[] parameters)
    {
        yield return base.OnShow(parameters);

        if (this.context is Army)
        {
            Army army = this.context as Army;

            // Fetched on every show, so the comparison always uses whichever player controller is
            // active at that moment.
            IGameService gameService = Services.GetService<IGameService>();
            IPlayerControllerRepositoryService playerControllerRepository = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
            Empire playerEmpire = (playerControllerRepository.ActivePlayerController.Empire as Empire);

            if (army.Empire == playerEmpire)
            {
                this.ArmySideLabel.Text = "%PanelFeatureArmyOwnTitle";
            }
            else
            {
                // Empires that are not major empires always count as enemies. A major empire
                // counts as an enemy only when the diplomatic state is War, ColdWar or Unknown, so
                // a missing relation or state leaves it friendly.
                bool isEnemy = false;
                if (army.Empire is MajorEmpire)
                {
                    DiplomaticRelation relation = playerEmpire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(army.Empire);
                    if (relation != null && relation.State != null)
                    {
                        if (relation.State.Name == DiplomaticRelationState.Names.War || relation.State.Name == DiplomaticRelationState.Names.ColdWar || relation.State.Name == DiplomaticRelationState.Names.Unknown)
                        {
                            isEnemy = true;
                        }
                    }
                }
                else
                {
                    isEnemy = true;
                }

                if (isEnemy)
                {
                    this.ArmySideLabel.Text = "%PanelFeatureArmyEnemyTitle";
                }
                else
                {
                    this.ArmySideLabel.Text = "%PanelFeatureArmyFriendlyTitle";
                }
            }

            // Only counts above one use the plural text, so 0 and 1 both use the single text; with
            // three units, "$Units" in the plural string is replaced by "3".
            int count = army.StandardUnits.Count;
            if (count > 1)
            {
                this.UnitsCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatPlural").Replace("$Units", count.ToString());
            }
            else
            {
                this.UnitsCountLabel.Text = AgeLocalizer.Instance.LocalizeString("%PanelFeatureArmyUnitCountFormatSingle").Replace("$Units", count.ToString());
            }
        }
        else
        {
            this.ArmySideLabel.Text = string.Empty;
            this.UnitsCountLabel.Text = string.Empty;
        }
    }
}
