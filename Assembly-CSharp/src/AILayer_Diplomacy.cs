/*
 * Runs an AI empire's path to war against a human empire. CreateLocalNeeds picks a human rival
 * whose relation is ColdWar and either prepares for war or starts a chain of orders. The chain
 * finds or creates a contract with the rival, posts the empire-point cost of a ColdWarToWar term,
 * adds that term, and then proposes the contract. Each step runs from the previous order's ticket
 * callback. selectedEmpire and diplomaticContract carry state between those callbacks.
 * ExecuteNeeds engages a war that is already declared against empire index 0.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class AILayer_Diplomacy : AILayer
{
        /// <summary>
        /// Target of the declaration chain. A non-null value means a chain is running, so
        /// CreateLocalNeeds starts no second one. OnChangeDiplomaticContractStateSucceed sets it
        /// back to null, as does DiplomaticContractCreationComplete when no contract is found.
        /// </summary>
        private Empire selectedEmpire;

        /// <summary>
        /// Contract for selectedEmpire. OnDiplomaticContractOrderSucceed reads it to propose the
        /// contract, and it returns to null when the chain ends.
        /// </summary>
        private DiplomaticContract diplomaticContract;

        private DepartmentOfForeignAffairs departmentOfForeignAffairs;

        private Game game;

        /// <summary>
        /// The target must be stored before GetOrCreateContract runs, because it and every later
        /// callback look the contract up by selectedEmpire.
        /// </summary>
        private void DeclareWarPlaceHolder(Empire enemy)
        {
            this.selectedEmpire = enemy;
            this.GetOrCreateContract();
        }

        private void GetOrCreateContract()
        {
            var diplomacyService = this.game.Services.GetService<IDiplomacyService>();

            DiplomaticContract diplomaticContract;
            // When no active contract exists, the chain goes on asynchronously through the
            // creation ticket. When one exists, it goes on at once with the same handler the
            // callback would reach.
            if (!diplomacyService.TryGetActiveDiplomaticContract(this.AIEntity.Empire, this.selectedEmpire, out diplomaticContract))
            {
                var order = new OrderCreateDiplomaticContract(this.AIEntity.Empire, this.selectedEmpire);

                Ticket ticket;
                // DiplomaticContractCreationComplete runs when this order's ticket is raised.
                this.AIEntity.Empire.PlayerControllers.AI.PostOrder(order, out ticket, DiplomaticContractCreationComplete);
            }
            else
            {
                this.diplomaticContract = diplomaticContract;
                this.OnDiplomaticContractChanged(diplomaticContract);
            }
        }

        private void DiplomaticContractCreationComplete(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
        {
            var diplomacyService = this.game.Services.GetService<IDiplomacyService>();

            DiplomaticContract diplomaticContract;
            // The contract is looked up again instead of being read from the ticket. If it is
            // still missing, no further orders are posted.
            if (!diplomacyService.TryGetActiveDiplomaticContract(this.AIEntity.Empire, this.selectedEmpire, out diplomaticContract))
            {
                this.selectedEmpire = null;
                return;
            }

            this.diplomaticContract = diplomaticContract;
            this.OnDiplomaticContractChanged(this.diplomaticContract);
        }

        private void OnDiplomaticContractChanged(DiplomaticContract diplomaticContract)
        {
            // Reads the ColdWarToWar element from the database and casts it to the relation-state
            // term definition used to build the term.
            var db = Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false);

            DepartmentOfForeignAffairs.ConstructibleElement constructibleElement;
            if (!db.TryGetValue("ColdWarToWar", out constructibleElement))
            {
            }

            var termDefinition = constructibleElement as DiplomaticTermDiplomaticRelationStateDefinition;
            var term = new DiplomaticTermDiplomaticRelationState(termDefinition, this.AIEntity.Empire, this.AIEntity.Empire, selectedEmpire);

            // The term's empire-point cost for the AI empire is posted as a resource transfer
            // before the order that adds the term.
            var cost = DepartmentOfForeignAffairs.GetEmpirePointCost(term, this.AIEntity.Empire);
            var orderTransferResources = new OrderTransferResources(this.AIEntity.Empire.Index, DepartmentOfTheTreasury.Resources.EmpirePoint, cost);

            this.AIEntity.Empire.PlayerControllers.AI.PostOrder(orderTransferResources);

            var orderChangeDiplomaticContractTermsCollection = new OrderChangeDiplomaticContractTermsCollection(diplomaticContract, new[] { DiplomaticTermChange.Add(term) });

            Ticket ticket;
            // When this ticket is raised, OnDiplomaticContractOrderSucceed moves the contract to
            // Proposed.
            this.AIEntity.Empire.PlayerControllers.AI.PostOrder(orderChangeDiplomaticContractTermsCollection, out ticket, this.OnDiplomaticContractOrderSucceed);
        }

        private void OnDiplomaticContractOrderSucceed(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
        {
            // Does nothing if the chain has already cleared the contract.
            if (this.diplomaticContract == null)
            {
                return;
            }

            var orderChangeDiplomaticContractState = new OrderChangeDiplomaticContractState(this.diplomaticContract, DiplomaticContractState.Proposed);

            Ticket ticket;
            this.AIEntity.Empire.PlayerControllers.AI.PostOrder(orderChangeDiplomaticContractState, out ticket, this.OnChangeDiplomaticContractStateSucceed);
        }

        private void OnChangeDiplomaticContractStateSucceed(object sender, TicketRaisedEventArgs ticketRaisedEventArgs)
        {
            // Clearing both fields lets a later CreateLocalNeeds pass start a new declaration.
            this.selectedEmpire = null;
            this.diplomaticContract = null;
        }

        /// <summary>
        /// Coroutine that waits for the base initialization, then caches the foreign-affairs agency
        /// and the game. It registers both handlers under the ExecuteNeeds pass.
        /// </summary>
        public override IEnumerator Initialize(AIEntity aiEntity)
        {
            yield return base.Initialize(aiEntity);
            this.departmentOfForeignAffairs = this.AIEntity.Empire.GetAgency<DepartmentOfForeignAffairs>();

            var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
            this.game = gameService.Game as Game;

            this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Diplomacy_CreateLocalNeedsPass", this.CreateLocalNeeds);
            this.AIEntity.RegisterPass(AIEntity.Passes.ExecuteNeeds.ToString(), "AILayer_Diplomacy_ExecuteNeedsPass", this.ExecuteNeeds);
        }

        public override void Release()
        {
            base.Release();

            this.departmentOfForeignAffairs = null;
            this.game = null;
        }

        /// <summary>
        /// Returns the index of the first empire, in DiplomaticRelations order, whose relation
        /// state is set and not Unknown and which is not AI-controlled. It returns -1 during the
        /// start plan or when no empire matches. Example: relations 0 (AI), 1 (human, Unknown), 2
        /// (human, ColdWar) give 2.
        /// </summary>
        public int IWantWarAgainstPlayer()
        {
            var layerStrategy = this.AIEntity.GetLayer<AILayer_Strategy>();
            if (layerStrategy.GetCurrentStrategicPlan() is AIStrategicPlan_Start)
            {
                return -1;
            }

            for (var i = 0; i < this.departmentOfForeignAffairs.DiplomaticRelations.Count; i++)
            {
                var empireIndex = this.departmentOfForeignAffairs.DiplomaticRelations[i].OtherEmpireIndex;

                // The null check comes first because State.Name would fail on a relation that has
                // no state.
                if (this.departmentOfForeignAffairs.DiplomaticRelations[i].State != null
                    && this.departmentOfForeignAffairs.DiplomaticRelations[i].State.Name != DiplomaticRelationState.Names.Unknown
                    && !this.game.Empires[empireIndex].IsControlledByAI)
                {
                    return empireIndex;
                }
            }

            return -1;
        }

        protected override void CreateLocalNeeds(StaticString context, StaticString pass)
        {
            base.CreateLocalNeeds(context, pass);

            var enemy = this.IWantWarAgainstPlayer();
            // Acts only when the relation with the chosen empire is ColdWar. At any other state
            // this pass does nothing.
            if (enemy != -1 && this.departmentOfForeignAffairs.DiplomaticRelations[enemy].State.Name == DiplomaticRelationState.Names.ColdWar)
            {
                var empire = this.AIEntity as AIEntity_Empire;
                var warLayer = empire.GetLayer<AILayer_War>();
                // With war status None, preparation is started and the pass ends. The declaration
                // waits for a later pass that finds the status Ready.
                if (warLayer.GetWarStatusWithEmpire(enemy, AILayer_War.WarStatusType.None)/*Not ready*/)
                {
                    warLayer.PrepareWarWithEmpire(enemy);
                    return;
                }
                else if (warLayer.GetWarStatusWithEmpire(enemy, AILayer_War.WarStatusType.Ready)/*Not engaged*/)
                {
                    if (this.selectedEmpire == null/*No declare war in progress*/)
                    {
                        this.DeclareWarPlaceHolder(this.game.Empires[enemy]);
                    }
                    return;
                }
            }
        }

        protected override void ExecuteNeeds(StaticString context, StaticString pass)
        {
            base.ExecuteNeeds(context, pass);

            // The empire index checked here is fixed at 0. The block is skipped when the AI itself
            // is empire 0.
            var adversaryIndex = 0;
            if (this.AIEntity.Empire.Index != adversaryIndex && this.departmentOfForeignAffairs.DiplomaticRelations[adversaryIndex].State.Name == DiplomaticRelationState.Names.War)
            {
                var empire = this.AIEntity as AIEntity_Empire;
                var warLayer = empire.GetLayer<AILayer_War>();
                // At war with empire 0 but not yet engaged: engagement is started and the pass
                // ends.
                if (!warLayer.GetWarStatusWithEmpire(adversaryIndex, AILayer_War.WarStatusType.Engaged)/*Not engaged*/)
                {
                    warLayer.EngageWarWithEmpire(adversaryIndex);
                    return;
                }
            }
        }
}
