using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the diplomacy and the market (C12, C13) on a game of two empires with the game's diplomacy, trade and
    /// entity ancillaries: the orders go through their departments' preprocessors and processors.
    /// </summary>
    [Collection("Engine")]
    public class DiplomacyMarketTests
    {
        [Fact]
        public void C12_AContractProposedAndSignedAppliesItsTermAndChangesTheRelationState()
        {
            EngineLoop.Reset();
            try
            {
                global::Game game = DiplomacyMarketTests.MakeGame();
                global::Empire proposer = game.Empires[0];
                global::Empire receiver = game.Empires[1];
                DepartmentOfForeignAffairs proposerAffairs = proposer.GetAgency<DepartmentOfForeignAffairs>();
                DepartmentOfForeignAffairs receiverAffairs = receiver.GetAgency<DepartmentOfForeignAffairs>();
                Assert.Equal("DiplomaticRelationStateUnknown", (string)proposerAffairs.GetDiplomaticRelation(receiver).State.Name);

                DiplomacyMarketTests.Process(proposerAffairs, "CreateDiplomaticContract", new OrderCreateDiplomaticContract(proposer, receiver));
                DiplomaticContract contract;
                Assert.True(game.Services.GetService<IDiplomacyService>().TryGetActiveDiplomaticContract(proposer, receiver, out contract));
                Assert.False(DiplomacyMarketTests.Preprocess(proposerAffairs, "ChangeDiplomaticContractState", new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed)));

                DiplomaticTermDiplomaticRelationStateDefinition toPeace = new DiplomaticTermDiplomaticRelationStateDefinition { XmlSerializableName = "ToPeace", XmlSerializableDiplomaticRelationStateReference = "DiplomaticRelationStatePeace" };
                DiplomaticTerm term = new DiplomaticTermDiplomaticRelationState(toPeace, proposer, proposer, receiver);
                DiplomacyMarketTests.Process(proposerAffairs, "ChangeDiplomaticContractTermsCollection", new OrderChangeDiplomaticContractTermsCollection(contract, new[] { DiplomaticTermChange.Add(term) }));
                DiplomacyMarketTests.Process(proposerAffairs, "ChangeDiplomaticContractState", new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed));
                Assert.Equal("DiplomaticRelationStateUnknown", (string)receiverAffairs.GetDiplomaticRelation(proposer).State.Name);

                DiplomacyMarketTests.Process(receiverAffairs, "ChangeDiplomaticContractState", new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Signed));
                Assert.Equal(DiplomaticContractState.Signed, contract.State);
                Assert.Equal("DiplomaticRelationStatePeace", (string)proposerAffairs.GetDiplomaticRelation(receiver).State.Name);
                Assert.Equal("DiplomaticRelationStatePeace", (string)receiverAffairs.GetDiplomaticRelation(proposer).State.Name);
                Assert.True(receiverAffairs.GetDiplomaticRelation(proposer).HasAbility("DiplomaticAbilityTrade"));
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        [Fact]
        public void C13_ABuyoutMovesTheResourceAndTheMoney_OneBeyondTheMoneyIsRefused()
        {
            EngineLoop.Reset();
            try
            {
                global::Game game = DiplomacyMarketTests.MakeGame();
                global::Empire buyer = game.Empires[0];
                DepartmentOfTheTreasury treasury = buyer.GetAgency<DepartmentOfTheTreasury>();
                DepartmentOfPlanificationAndDevelopment planification = buyer.GetAgency<DepartmentOfPlanificationAndDevelopment>();
                Tradable tradable = game.Services.GetService<ITradeManagementService>().CreateNewTradableResources(DepartmentOfTheTreasury.Resources.EmpireResearch, 10f);
                treasury.TryTransferResources(buyer, DepartmentOfTheTreasury.Resources.EmpireMoney, 100f);

                // 4 at the reference price of 10, with 10% of taxes on top.
                OrderBuyoutTradable order = new OrderBuyoutTradable(0, tradable.UID, 4f);
                DiplomacyMarketTests.Process(planification, "BuyoutTradable", order);
                Assert.Equal(44f, order.Price, 3);
                Assert.Equal(56f, DiplomacyMarketTests.Stock(treasury, buyer, DepartmentOfTheTreasury.Resources.EmpireMoney), 3);
                Assert.Equal(4f, DiplomacyMarketTests.Stock(treasury, buyer, DepartmentOfTheTreasury.Resources.EmpireResearch), 3);
                Assert.Equal(6f, tradable.Quantity);
                Assert.True(tradable.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, buyer, 4f) > 44f);

                Assert.False(DiplomacyMarketTests.Preprocess(planification, "BuyoutTradable", new OrderBuyoutTradable(0, tradable.UID, 6f)));
                Assert.Equal(56f, DiplomacyMarketTests.Stock(treasury, buyer, DepartmentOfTheTreasury.Resources.EmpireMoney), 3);
                Assert.Equal(6f, tradable.Quantity);
            }
            finally
            {
                EngineLoop.Reset();
            }
        }

        /// <summary>
        /// A game of two major empires (treasury, diplomacy, planification) and the ancillaries that the jobs reach.
        /// </summary>
        private static global::Game MakeGame()
        {
            typeof(Services).GetMethod("Clear", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Databases.Load(Path.Combine(AppContext.BaseDirectory, "Data"));
            global::Game game = new global::Game();
            GameService gameService = new GameObject("GameService").AddComponent<GameService>();
            typeof(GameService).GetProperty("Game").SetValue(gameService, game);
            Services.AddService<IGameService>(gameService);
            GameObject host = new GameObject("Ancillaries");
            DiplomacyMarketTests.Run(host.AddComponent<GameEntityRepository>().Ignite(game));
            DiplomacyMarketTests.Run(host.AddComponent<DiplomacyManager>().Ignite(game));
            DiplomacyMarketTests.Run(host.AddComponent<TradeManager>().Ignite(game));
            global::Empire[] empires = new global::Empire[] { new TradingEmpire("Empire#0"), new TradingEmpire("Empire#1") };
            typeof(global::Game).GetProperty("Empires").SetValue(game, empires);
            for (int index = 0; index < empires.Length; index++)
            {
                empires[index].Index = index;
                empires[index].SimulationObject.Tags.AddTag("EmpireTypeMajor");
                DiplomacyMarketTests.Run(empires[index].Initialize());
            }
            foreach (global::Empire empire in empires)
            {
                DiplomacyMarketTests.Run(empire.LoadGame(game));
            }
            return game;
        }

        private static bool Preprocess(Agency agency, string name, Order order)
        {
            MethodInfo preprocessor = agency.GetType().GetMethod(name + "Preprocessor", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { order.GetType() }, null);
            return (bool)preprocessor.Invoke(agency, new object[] { order });
        }

        /// <summary>
        /// As the server and then each client do: the preprocessor accepts the order, the processor applies it.
        /// </summary>
        private static void Process(Agency agency, string name, Order order)
        {
            Assert.True(DiplomacyMarketTests.Preprocess(agency, name, order));
            MethodInfo processor = agency.GetType().GetMethod(name + "Processor", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { order.GetType() }, null);
            DiplomacyMarketTests.Run((IEnumerator)processor.Invoke(agency, new object[] { order }));
        }

        private static float Stock(DepartmentOfTheTreasury treasury, global::Empire empire, StaticString resourceName)
        {
            float value;
            Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, resourceName, out value, false));
            return value;
        }

        private static void Run(IEnumerator coroutine)
        {
            while (coroutine.MoveNext())
            {
                IEnumerator inner = coroutine.Current as IEnumerator;
                if (inner != null)
                {
                    DiplomacyMarketTests.Run(inner);
                }
            }
        }

        private class TradingEmpire : MajorEmpire
        {
            public TradingEmpire(string name) : base(name, null, 0)
            {
            }

            protected override void CreateAgencies()
            {
                this.AddAgency(new DepartmentOfTheTreasury(this));
                this.AddAgency(new DepartmentOfPlanificationAndDevelopment(this));
                this.AddAgency(new DepartmentOfForeignAffairs(this));
            }
        }
    }
}
