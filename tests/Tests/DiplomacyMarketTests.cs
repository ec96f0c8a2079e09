using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The diplomacy and the market in a game started as the Player starts it, the orders posted
    /// through the empires' player controllers.
    /// </summary>
    [Collection("Engine")]
    public class DiplomacyMarketTests
    {
        /// <summary>
        /// The human empire makes a contract with the peace term (as the negotiation screen does) and proposes it;
        /// the other major empire, an AI, signs it by itself on its turn (the relation score is not below zero): the term
        /// applies, the relation state changes on both sides. A contract proposed twice is refused.
        /// </summary>
        [Fact]
        public void AContractProposedToTheAIIsSignedByItAndChangesTheRelationState()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire proposer = (global::Empire)playerController.Empire;
            MajorEmpire receiver = game.Empires.OfType<MajorEmpire>().First(major => major != proposer);
            Assert.All(game.Empires.OfType<MajorEmpire>(), major => Assert.NotNull(major.GetAgency<DepartmentOfForeignAffairs>()));
            DepartmentOfForeignAffairs proposerAffairs = proposer.GetAgency<DepartmentOfForeignAffairs>();
            DepartmentOfForeignAffairs receiverAffairs = receiver.GetAgency<DepartmentOfForeignAffairs>();
            Assert.Equal("DiplomaticRelationStateUnknown", (string)proposerAffairs.GetDiplomaticRelation(receiver).State.Name);

            DiplomaticContract contract = null;
            proposerAffairs.PreFillContract(receiver, made => contract = made, "DiplomaticRelationStatePeace");
            for (int frame = 0; frame < 200 && contract == null; frame++)
            {
                EngineLoop.Update();
            }

            Assert.IsType<DiplomaticTermDiplomaticRelationState>(Assert.Single(contract.Terms));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed)));
            Assert.False(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Proposed)));
            Assert.Equal("DiplomaticRelationStateUnknown", (string)receiverAffairs.GetDiplomaticRelation(proposer).State.Name);

            ArmyUnitTests.EndTurn(game);
            Assert.Equal(DiplomaticContractState.Signed, contract.State);
            Assert.Equal("DiplomaticRelationStatePeace", (string)proposerAffairs.GetDiplomaticRelation(receiver).State.Name);
            Assert.Equal("DiplomaticRelationStatePeace", (string)receiverAffairs.GetDiplomaticRelation(proposer).State.Name);
            Assert.True(receiverAffairs.GetDiplomaticRelation(proposer).HasAbility("DiplomaticAbilityTrade"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Terms and refusal: the AI empire makes a contract with the human (as its diplomacy layer does) holding the
        /// terms that the negotiation screen lists with the human as provider (GetDiplomaticTerms), peace left out: war,
        /// 10 money, the human's technology, its city; it proposes it and the human signs it: the relation is war on both
        /// sides and the money, the technology and the city go to the AI. The peace the AI proposes next, the human
        /// refuses: the relation stays war, and the refused contract cannot be signed.
        /// </summary>
        [Fact]
        public void EachTermOfASignedContractApplies_ARefusedContractChangesNothing()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire human = (global::Empire)playerController.Empire;
            MajorEmpire ai = game.Empires.OfType<MajorEmpire>().First(major => major != human);
            City city = EmpireCityTests.FoundCity(game, playerController);
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMapActionParley", out technology));
            DepartmentOfTheTreasury treasury = human.GetAgency<DepartmentOfTheTreasury>();
            treasury.TryTransferResources(human, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(human.Index, technology)));
            ArmyUnitTests.EndTurn(game);
            treasury.TryTransferResources(human, DepartmentOfTheTreasury.Resources.EmpireMoney, 10f);
            float humanMoney = EmpireCityTests.Money(treasury, human);
            float aiMoney = EmpireCityTests.Money(ai.GetAgency<DepartmentOfTheTreasury>(), ai);

            DiplomaticContract Propose(Func<DiplomaticTerm, bool> pick)
            {
                Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderCreateDiplomaticContract(ai, human)));
                DiplomaticContract made;
                Assert.True(game.GetService<IDiplomacyService>().TryGetActiveDiplomaticContract(ai, human, out made));
                List<DiplomaticTerm> terms = new List<DiplomaticTerm>();
                foreach (DiplomaticTermDefinition definition in Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false).GetValues().OfType<DiplomaticTermDefinition>())
                {
                    DepartmentOfForeignAffairs.GetDiplomaticTerms(definition, made, human, ai, ref terms);
                }

                terms.OfType<DiplomaticTermResourceExchange>().ToList().ForEach(term => term.Amount = 10f);
                Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractTermsCollection(made, terms.Where(pick).Select(term => DiplomaticTermChange.Add(term)).ToArray())));
                Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractState(made, DiplomaticContractState.Proposed)));
                return made;
            }

            DiplomaticContract contract = Propose(term => term.Definition.Name != "DiplomaticTermPeace");
            Assert.Equal(4, contract.Terms.Count);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(contract, DiplomaticContractState.Signed)));
            Assert.Equal("DiplomaticRelationStateWar", (string)human.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(ai).State.Name);
            Assert.Equal("DiplomaticRelationStateWar", (string)ai.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(human).State.Name);
            Assert.Equal(humanMoney - 10f, EmpireCityTests.Money(treasury, human));
            Assert.Equal(aiMoney + 10f, EmpireCityTests.Money(ai.GetAgency<DepartmentOfTheTreasury>(), ai));
            Assert.Equal(DepartmentOfScience.ConstructibleElement.State.Researched, ai.GetAgency<DepartmentOfScience>().GetTechnologyState(technology));
            Assert.Same(ai, city.Empire);

            DiplomaticContract peace = Propose(term => term is DiplomaticTermDiplomaticRelationState);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(peace, DiplomaticContractState.Refused)));
            Assert.Equal(DiplomaticContractState.Refused, peace.State);
            Assert.False(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(peace, DiplomaticContractState.Signed)));
            Assert.Equal("DiplomaticRelationStateWar", (string)human.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(ai).State.Name);
            EngineLoop.Reset();
        }

        /// <summary>
        /// An empire sells research on the market and buys part of it back; buying it all back costs more than the
        /// sale brought (the taxes) and is refused; at the next turn's start the category's tendency goes back toward zero;
        /// the market's bytes (OrderRefreshMarketplace) make the same market on a peer. Units sold go on the market; a
        /// booster on sale, once bought, is active.
        /// </summary>
        [Fact]
        public void AnEmpireSellsAResourceAndBuysItBack_OneBeyondTheMoneyIsRefused()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            ITradeManagementService market = game.GetService<ITradeManagementService>();
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 10f);

            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableResource(empire.Index, "EmpireResearch", 10f)));
            float money = EmpireCityTests.Money(treasury, empire);
            Assert.Equal(90f, money, 3);
            List<ITradable> tradables;
            Assert.True(market.TryGetTradables("TradableResourceEmpireResearch", out tradables));
            ITradable research = Assert.Single(tradables);
            Assert.Equal(10f, research.Quantity);

            Assert.False(ArmyUnitTests.Post(playerController, new OrderBuyoutTradable(empire.Index, research.UID, 10f)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBuyoutTradable(empire.Index, research.UID, 4f)));
            Assert.Equal(6f, research.Quantity);
            Assert.True(EmpireCityTests.Money(treasury, empire) < money);
            float stock;
            Assert.True(treasury.TryGetResourceStockValue(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, out stock, false));
            Assert.Equal(4f, stock, 3);

            TradableCategoryTendency tendency;
            Assert.True(market.TryGetTradableCategoryState("TradableResourceEmpireResearch", out tendency));
            float before = tendency.Value;
            Assert.True(before < 0f);
            ArmyUnitTests.EndTurn(game);
            Assert.True(tendency.Value > before && tendency.Value < 0f);

            // In a network game the server's OrderRefreshMarketplace carries the market to a joining peer's client.
            TradeManager peer = new GameObject("Peer").AddComponent<TradeManager>();
            peer.LoadFromBytes(market.DumpAsBytes());
            ITradable copy;
            Assert.True(peer.TryGetTradableByUID(research.UID, out copy));
            Assert.Equal(6f, copy.Quantity);
            TradableCategoryTendency copyTendency;
            Assert.True(peer.TryGetTradableCategoryState("TradableResourceEmpireResearch", out copyTendency));
            Assert.Equal(tendency.Value, copyTendency.Value);

            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.First();
            money = EmpireCityTests.Money(treasury, empire);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, army.StandardUnits.Select(unit => unit.GUID).ToArray())));
            Assert.DoesNotContain(army, empire.GetAgency<DepartmentOfDefense>().Armies);
            Assert.True(market.TryGetTradables("TradableUnit", out tradables) && EmpireCityTests.Money(treasury, empire) > money);
            ITradable booster = market.CreateNewTradableBooster("BoosterSacrificePopulationVariableDuration", 1f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBuyoutTradable(empire.Index, booster.UID, 1f)));
            Assert.Single(empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().GetActiveBoosters());
            EngineLoop.Reset();
        }

        /// <summary>
        /// A hero sold goes on the market; bought back (as the marketplace screen's Buy button posts it), its price is
        /// taken, it is the empire's hero again, registered once, and the next turns come.
        /// </summary>
        [Fact]
        public void AnEmpireBuysAHeroBackFromTheMarket_TheNextTurnsCome()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            ITradeManagementService market = game.GetService<ITradeManagementService>();
            DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = education.Heroes.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableHero(empire.Index, hero.GUID)));
            Assert.Empty(education.Heroes);
            List<ITradable> tradables;
            Assert.True(market.TryGetTradables("TradableHero", out tradables));
            ITradable tradable = Assert.Single(tradables);

            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 500f);
            float money = EmpireCityTests.Money(treasury, empire);
            float price = tradable.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, empire, 1f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderBuyoutTradable(empire.Index, tradable.UID, tradable.Quantity)));
            Assert.Same(hero, education.Heroes.Single());
            Assert.Equal(money - price, EmpireCityTests.Money(treasury, empire), 3);
            IGameEntity registered;
            Assert.True(game.GetService<IGameEntityRepositoryService>().TryGetValue(hero.GUID, out registered));
            Assert.Same(hero, registered);
            int turn = game.Turn;
            ArmyUnitTests.EndTurn(game);
            ArmyUnitTests.EndTurn(game);
            Assert.Equal(turn + 2, game.Turn);
            EngineLoop.Reset();
        }

        /// <summary>
        /// A booster of the empire's vault sold (as the marketplace's SalablePanel posts it, with the vault
        /// boosters' GUIDs) leaves the vault for the market, and its price is paid; it cannot be sold twice. Nothing in
        /// the game fills a vault yet, so the test puts the booster there.
        /// </summary>
        [Fact]
        public void AnEmpireSellsABoosterOfItsVault()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
            const string boosterName = "BoosterSacrificePopulationVariableDuration";
            VaultItem vaultBooster = new VaultItem(game.GetService<IGameEntityRepositoryService>().GenerateGUID(), Databases.GetDatabase<Cyrotor.Endless.Fantasy.BoosterDefinition>(false).GetValue(boosterName));
            ((List<VaultItem>)typeof(DepartmentOfEducation).GetField("vaultItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(education)).Add(vaultBooster);

            float money = EmpireCityTests.Money(treasury, empire);
            float price = TradableBooster.GetPriceWithSalesTaxes(boosterName, TradableTransactionType.Sellout, empire, 1f);
            Assert.True(price > 0f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableBooster(empire.Index, boosterName, new[] { vaultBooster.GUID })));
            Assert.Empty(education.GetVaultItems<Cyrotor.Endless.Fantasy.BoosterDefinition>());
            Assert.Equal(money + price, EmpireCityTests.Money(treasury, empire), 3);
            List<ITradable> tradables;
            Assert.True(game.GetService<ITradeManagementService>().TryGetTradables("TradableBooster" + boosterName, out tradables));
            TradableBooster onSale = Assert.IsType<TradableBooster>(Assert.Single(tradables));
            Assert.Equal(1f, onSale.Quantity);
            Assert.Equal(vaultBooster.GUID, Assert.Single(onSale.GameEntityGUIDs));
            Assert.False(ArmyUnitTests.Post(playerController, new OrderSelloutTradableBooster(empire.Index, boosterName, new[] { vaultBooster.GUID })));
            EngineLoop.Reset();
        }

        /// <summary>
        /// Silk and a unit put on sale after the game began show their filters on the marketplace screen, with
        /// their counts, while an empty category's filter stays hidden; the Luxury filter lists the Silk offer, which the
        /// screen's Buy button buys. Silk is sold as the screen's SalablePanel posts it (the order asks for no technology), and
        /// the SalablePanel's confirmed Sell button sells it.
        /// </summary>
        [Fact]
        public void TheMarketplaceScreenShowsTheFiltersOfOffersPutOnSaleAfterTheStart_ItsBuyButtonBuysAndItsSellButtonSells()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            treasury.TryTransferResources(empire, "Silk", 5f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableResource(empire.Index, "Silk", 5f)));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.First();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, new[] { army.StandardUnits.First().GUID })));
            game.GetService<ITradeManagementService>().CreateNewTradableBooster("BoosterSacrificePopulationVariableDuration", 1f);

            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            guiService.GetGuiPanel<ControlBanner>().ScreenToggles[(int)GameScreenType.Marketplace].Click();
            EngineLoop.Run(3);
            GameMarketplaceScreen marketplace = guiService.GetGuiPanel<GameMarketplaceScreen>();
            FilterToggle luxury = marketplace.FiltersContainer.GetFilter("Luxury");
            FilterToggle unit = marketplace.FiltersContainer.GetFilter("Unit");
            FilterToggle booster = marketplace.FiltersContainer.GetFilter("Booster");
            Assert.True(luxury.AgeTransform.Visible && unit.AgeTransform.Visible && booster.AgeTransform.Visible);
            Assert.Equal(new[] { "1", "1", "1" }, new[] { luxury.CountLabel.Text, unit.CountLabel.Text, booster.CountLabel.Text });
            Assert.False(marketplace.FiltersContainer.GetFilter("Hero").AgeTransform.Visible);

            luxury.Toggle.Click();
            EngineLoop.Run(2);
            TradablesListPanel shown = (TradablesListPanel)marketplace.TradablesContainer.SubPanels.Single(panel => panel.IsVisible);
            TradableLine line = shown.GetComponentsInChildren<TradableLine>(false).Single();
            Assert.Equal("Silk", ((TradableResource)line.Tradable).ResourceName.ToString());
            line.SelectionToggle.Click();
            Assert.True(marketplace.BuyButton.Enable);
            treasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireMoney, 500f);
            AgeControlButton buy = marketplace.BuyButton.GetComponent<AgeControlButton>();
            buy.OnActivateMethod = "OnBuyCB";
            buy.OnActivateObject = marketplace.gameObject;
            buy.Click();
            EngineLoop.Run(10);
            Assert.Equal(5f, empire.GetPropertyValue("SilkStock"));
            Assert.Empty(shown.GetComponentsInChildren<TradableLine>(false).Where(bound => bound.Tradable != null));

            // The SalablePanel's Sell button, confirmed, sells the selected Silk stock.
            marketplace.SalablePanel.FiltersContainer.GetFilter("Luxury").Toggle.Click();
            EngineLoop.Run(2);
            SalableResourceStock silk = marketplace.SalablePanel.GetComponentsInChildren<SalableResourceStock>(false).Single(stock => stock.ResourceDefinition.Name == "Silk");
            silk.SelectionToggle.OnSwitchMethod = "OnToggleCB";
            silk.SelectionToggle.OnSwitchObject = silk.gameObject;
            silk.SelectionToggle.Click();
            AgeControlButton sell = marketplace.SalablePanel.SellButton;
            sell.OnActivateMethod = "OnSellCB";
            sell.OnActivateObject = marketplace.SalablePanel.gameObject;
            sell.Click();
            AgeControlButton yes = MessagePanel.Instance.ButtonsProperties.ButtonProperties[0].Button;
            yes.OnActivateMethod = "OnButton1CB";
            yes.OnActivateObject = MessagePanel.Instance.gameObject;
            yes.Click();
            EngineLoop.Run(10);
            Assert.Equal(4f, empire.GetPropertyValue("SilkStock"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// A booster bought and activated on a city puts its descriptor on the city (its industry rises), counts
        /// down at each turn's end and leaves the city when it runs out.
        /// </summary>
        [Fact]
        public void ABoosterBoughtOnACityAppliesForItsDurationThenExpires()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            DepartmentOfPlanificationAndDevelopment planification = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>();
            float industry = city.GetPropertyValue(SimulationProperties.CityIndustry);

            OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(empire.Index, "BoosterSacrificePopulation", 0UL);
            order.TargetGUID = (ulong)city.GUID;
            Assert.True(ArmyUnitTests.Post(playerController, order));
            Booster booster = Assert.Single(planification.GetActiveBoosters());
            Assert.Same(city, booster.Target);
            Assert.Equal(industry + 2f, city.GetPropertyValue(SimulationProperties.CityIndustry));
            Assert.Equal(5f, booster.GetPropertyValue(SimulationProperties.RemainingTime));

            ArmyUnitTests.EndTurn(game);
            Assert.Equal(4f, booster.GetPropertyValue(SimulationProperties.RemainingTime));
            for (int turn = 0; turn < 3; turn++)
            {
                ArmyUnitTests.EndTurn(game);
            }

            industry = city.GetPropertyValue(SimulationProperties.CityIndustry);
            ArmyUnitTests.EndTurn(game);
            Assert.Empty(planification.GetActiveBoosters());
            Assert.DoesNotContain(booster.SimulationObject, city.SimulationObject.Children);
            Assert.Equal(industry - 2f, city.GetPropertyValue(SimulationProperties.CityIndustry));
            EngineLoop.Reset();
        }

        /// <summary>
        /// With Silk in stock, the empire screen's Silk stock shows its activate button; clicked and confirmed, it
        /// posts OrderBuyoutAndActivateBooster for BoosterSilk, which takes its cost in Silk and activates the booster on the
        /// empire. With less Silk than its cost, the order is refused and the button hidden.
        /// </summary>
        [Fact]
        public void TheLuxuryStockActivatesItsBoosterForItsCostInTheLuxury_TooLittleIsRefused()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, "Silk", 7f);
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            guiService.Show(typeof(GameEmpireScreen), new object[0]);
            EngineLoop.Run(3);
            ResourceGuiStock silk = guiService.GetGuiPanel<GameEmpireScreen>().LuxuryResourcesEnumerator.GetComponentsInChildren<ResourceGuiStock>(false).Single(shown => !shown.Hidden);
            Assert.True(silk.ActivateButton.AgeTransform.Visible);
            silk.ActivateButton.OnActivateMethod = "OnActivateBooster";
            silk.ActivateButton.OnActivateObject = silk.gameObject;
            silk.ActivateButton.Click();
            EngineLoop.Run(2);
            AgeControlButton yes = MessagePanel.Instance.ButtonsProperties.ButtonProperties[0].Button;
            yes.OnActivateMethod = "OnButton1CB";
            yes.OnActivateObject = MessagePanel.Instance.gameObject;
            yes.Click();
            EngineLoop.Run(10);

            Booster booster = Assert.Single(empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().GetActiveBoosters());
            Assert.Equal("BoosterSilk", booster.BoosterDefinition.Name.ToString());
            Assert.Same(empire, booster.Target);
            Assert.Equal(2f, empire.GetPropertyValue("SilkStock"));
            Assert.False(silk.ActivateButton.AgeTransform.Visible);
            Assert.False(ArmyUnitTests.Post(playerController, new OrderBuyoutAndActivateBooster(empire.Index, "BoosterSilk", 0UL)));
            Assert.Equal(2f, empire.GetPropertyValue("SilkStock"));
            EngineLoop.Reset();
        }
    }
}
