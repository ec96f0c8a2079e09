/*
 * Modal panel that confirms a war declaration against another empire. OnShow records the target
 * empire and an optional description from its parameters, then refreshes, which re-enables the
 * declare button and empties the cost label. Confirming asks the empire's foreign affairs agency
 * to pre-fill a war contract. When a contract comes back, the negotiation screen opens on it and
 * this panel closes. Every exit path clears the stored target empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using UnityEngine;

    public class WarDeclarationModalPanel : GuiPlayerControllerModalPanel
    {
        public AgePrimitiveLabel DeclarationDescriptionLabel;
        public AgeTransform DeclareButton;
        public AgePrimitiveLabel DeclarationCostLabel;

        /// <summary>
        /// Target of the declaration. It is set only by OnShow and is cleared on cancel, on unbind
        /// and after the negotiation screen opens.
        /// </summary>
        private Empire otherEmpire;


        #region Constructors

        public WarDeclarationModalPanel(): base()
        { }

        #endregion

        #region GuiPanel

        public override void Bind(Empire empire)
        {
            base.Bind(empire);
        }

        public override void Unbind()
        {
            this.otherEmpire = null;
            base.Unbind();
        }

        public override void RefreshContent()
        {
            base.RefreshContent();
            this.RefreshButtons();
        }

        #endregion

        #region GuiModalPanel

        protected override IEnumerator OnHide(bool instant)
        {
            yield return base.OnHide(instant);
        }

        protected override IEnumerator OnShow(params object[] parameters)
        {
            yield return base.OnShow(parameters);
            // Parameter 0 is expected to be the target empire; anything else leaves otherEmpire
            // null because of the as cast.
            if (parameters.Length > 0)
            {
                otherEmpire = parameters[0] as Empire;
            }
            if (parameters.Length > 1)
            {
                string description = parameters[1] as string;
                this.DeclarationDescriptionLabel.Text = description;
            }
            // The button is disabled first, but RefreshContent then calls RefreshButtons, which
            // enables it again.
            this.DeclareButton.Enable = false;
            this.RefreshContent();
        }

        #endregion

        #region Events callbacks

        private void OnCancelCB(GameObject obj)
        {
            this.HandleCancelRequest();
            this.otherEmpire = null;
        }

        private void OnConfirmDeclarationCB(GameObject obj)
        {
            DepartmentOfForeignAffairs agency = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
            // The contract result is delivered to OnPreFillContractComplete rather than returned
            // here.
            agency.PreFillContract(otherEmpire, new Action<DiplomaticContract>(this.OnPreFillContractComplete), DiplomaticRelationState.Names.War);
        }

        #endregion

        #region Refresh

        private void RefreshButtons()
        {
            this.DeclareButton.Enable = true;
            float declarationCost = float.NaN;
            if (float.IsNaN(declarationCost))
            {
                this.DeclarationCostLabel.Text = string.Empty;
            }
            else
            {
                this.DeclarationCostLabel.Text = GuiFormater.FormatInstantCost(this.Empire, declarationCost, SimulationProperties.EmpirePoint, false, 1);
            }
        }
        #endregion

        #region Callbacks

        private void OnPreFillContractComplete(DiplomaticContract diplomaticContract)
        {
            // A null contract leaves the panel open with its target kept, so the player can retry
            // or cancel.
            if (diplomaticContract == null)
            {
                return;
            }
            IGuiService gameservice = Services.GetService<IGuiService>();
            gameservice.GetGuiPanel<GameNegotiationScreen>().Show(new object[] { diplomaticContract.EmpireWhichReceives });
            this.HandleCancelRequest();
            this.otherEmpire = null;
        }

        #endregion
    }
