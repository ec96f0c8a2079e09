/*
 * Checks that a game's state survives an autosave and a load. Each test plays a new game to a
 * turn's end so the autosave is written, copies that zip to a temporary file, resets the engine
 * and starts a game from the copy through `Load`. It then compares the loaded game with text taken
 * from the first game inside `GameSaving`, or at the next turn's begin for the market.
 * `SaveAndLoad` runs its parts in three phases: a setup before the save, which returns a checker
 * for the loaded game; the checker in turn returns a check run once the loaded game's first turn
 * has ended. The `Describe` helpers turn empires, contracts, market, moves, skills and statistics
 * into ordered strings, so equal lists stand for equal saved state.
 */
extern alias player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the xUnit "Engine" collection never run in parallel with each other, so only one
    /// test at a time drives the shared `EngineLoop` and `Services`.
    /// </summary>
    [Collection("Engine")]
    public class SaveTests
    {
        /// <summary>
        /// A new game started as the Player does, with a city and an army, writes its autosave at the end of
        /// each turn (the game, its empires with their cities and armies, the world, the statistics recording); a game
        /// started from the save of the second turn (--load) resumes at that turn with the same empires, cities, armies
        /// and statistics snapshots; a unit in the city's construction queue is read back with its design.
        /// </summary>
        [Fact]
        public void AGameWithACityAndAnArmySavedAfterTwoTurnsLoadsBackTheSame()
        {
            // Reset first so nothing from an earlier test's game is still running when this one
            // starts its own.
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            // A fresh GUID in the name keeps each run's copy apart from any other copy in the temp
            // folder.
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            // Removing the old autosave means the `File.Copy` below can only succeed on a save
            // written by this game; `File.Delete` does nothing when the file is absent.
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            global::Empire empire = (global::Empire)playerController.Empire;
            City city = EmpireCityTests.FoundCity(game, playerController);
            // Two soldier designs in one order give the army two units, which the `Army#` check
            // below counts.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, city.WorldPosition, "UnitDesignSoldier", "UnitDesignSoldier")));
            // A non-zero base money makes the empire's `EmpireMoneyStock` line differ from a
            // default empire's line.
            empire.SetPropertyBaseValue("EmpireMoneyStock", 42f);
            UnitDesign soldier = empire.GetAgency<DepartmentOfDefense>().UnitDesignDatabase.GetAvailableUnitDesignsAsEnumerable().First(design => design.Name == "UnitDesignSoldier");
            // A queued unit is set up before the save so the loaded city's queue can be checked
            // for its design.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueConstruction(empire.Index, city.GUID, soldier, string.Empty)));
            List<string> saved = null;
            IGameSerializationService serialization = Services.GetService<IGameSerializationService>();
            // The handler runs at each save and overwrites `saved`, so after two turns it holds
            // the description taken at the last save, which is the one in the autosave file.
            serialization.GameSaving += (sender, e) => saved = SaveTests.Describe(game);
            ArmyUnitTests.EndTurn(game);
            ArmyUnitTests.EndTurn(game);

            // The save descriptor's turn is the turn the last autosave recorded, here 2 after two
            // ends of turn.
            Assert.Equal(2, serialization.GameSaveDescriptor.Turn);
            // The first empire's line ends in `EmpireMoneyStock=` and its base value; anything but
            // 0 shows the money was recorded.
            Assert.Contains(saved, line => line.StartsWith("Empire#0 ") && !line.EndsWith("EmpireMoneyStock=0"));
            Assert.Contains(saved, line => line.StartsWith("City#") && line.Contains(":Center"));
            // Splitting on the design name gives one more piece than its number of occurrences.
            // For example, "Army#1 pos g1:UnitDesignSoldier:h g2:UnitDesignSoldier:h" yields 3
            // pieces, so the army line lists exactly the two soldiers.
            Assert.Contains(saved, line => line.StartsWith("Army#") && line.Split("UnitDesignSoldier").Length == 3);
            // These lines come from the statistics snapshots, written by the recursive
            // `Describe(Snapshot, ...)` as the snapshot name followed by its sorted keys.
            Assert.Contains(saved, line => line.StartsWith("Turn #1 ") && line.EndsWith(" Turn=1"));
            // Keys are sorted, so a line starting with `EmpireMoney=` after the name has that key
            // first, and `GlobalScore` must be among the rest.
            Assert.Contains(saved, line => line.StartsWith("Empire#0 EmpireMoney=") && line.Contains(" GlobalScore="));
            // The copy is what gets loaded, so the loaded game reads a file apart from the
            // autosave path.
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            // `Load` starts the game from the file and returns only once the client's main turn
            // state is reached, or after its frame limit.
            global::Game loaded = SaveTests.Load(copy);
            Assert.Equal(2, loaded.Turn);
            // The same `Describe` over the loaded game must match line for line, in order:
            // empires, cities, armies, regions, then statistics.
            Assert.Equal(saved, SaveTests.Describe(loaded));
            global::Empire loadedEmpire = loaded.Empires[empire.Index];
            // `Peek` reads the first queued element of the single city without removing it; it
            // must come back as a `UnitDesign`, not some other constructible.
            Assert.IsType<UnitDesign>(loadedEmpire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(loadedEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Single()).Peek().ConstructibleElement);
            EngineLoop.Reset();
            // The temporary copy is deleted only after the engine reset, once no game can still be
            // reading it.
            File.Delete(copy);
        }

        /// <summary>
        /// An all-AI game (--new-game --ai) saved after two turns loads (--load) and plays on two turns with no
        /// exception logged (a minor empire's roaming commander read back from the save takes its layer's step).
        /// </summary>
        [Fact]
        public void AnAllAIGameSavedAfterTwoTurnsLoadsAndPlaysOnWithNoException()
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            // Starts the all-AI game and runs it until it quits; the autosave it leaves behind is
            // the input of the load below.
            TurnLoopTests.StartNewGame(2, new List<string>(), 20000, null, true);
            // Copied before the reset, as in the other tests, so the load reads a file of its own.
            File.Copy(autosave, copy);
            EngineLoop.Reset();
            List<string> logged = new List<string>();
            // Collects the text of every diagnostic message logged from here on, which includes
            // the loaded game's whole run.
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            // Subscribed only after the first game ran, so only messages from loading and playing
            // the save are checked.
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;

            global::Game loaded = SaveTests.Load(copy);
            // The limit is set relative to the loaded turn: a save of turn 2 gives 4, which the
            // assertion below expects as the final turn.
            new GameObject("TurnLimit").AddComponent<player::Player.TurnLimit>().Turns = loaded.Turn + 2;
            // The frame cap ends the loop even if the engine never starts quitting; the
            // `IsQuitting` assertion then fails instead of the test hanging.
            for (int frame = 0; frame < 20000 && !EngineLoop.IsQuitting; frame++)
            {
                EngineLoop.Update();
            }

            // The handler is on a static event, so it is removed before the asserts; a failing
            // assert would otherwise leave it attached for later tests.
            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;
            Assert.True(EngineLoop.IsQuitting);
            Assert.Equal(4, loaded.Turn);
            // Any logged line that mentions "Exception" fails the test, whatever its level.
            Assert.DoesNotContain(logged, line => line.Contains("Exception"));
            EngineLoop.Reset();
            File.Delete(copy);
        }

        /// <summary>
        /// In a game where the two empires meet (the first part posts the game's first
        /// contact), each part sets up what it saves, and the game loaded from the autosave (--load) has each part back.
        /// </summary>
        [Fact]
        public void ASavedGameKeepsItsRelationsContractsHeroesMarketExplorationMovesAndGovernor()
        {
            // Parts run in the order given: `Relations` posts the first contact, which the later
            // parts' diplomacy and market actions build on.
            SaveTests.SaveAndLoad(SaveTests.Relations, SaveTests.Contracts, SaveTests.Heroes, SaveTests.Market, SaveTests.Exploration, SaveTests.Moves, SaveTests.Governor);
        }

        // Part 1: each relation's state, the turn it began and its score, on both sides; the pair's first contact is refused.
        private static Func<global::Game, Action> Relations(global::Game game, PlayerController playerController, City city)
        {
            // The active player's empire reports discovering empire 1 at its own city's tile; the
            // later checks read its index as 0.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderNotifyEmpireDiscovery(playerController.Empire.Index, 1, city.WorldPosition)));
            List<string> saved = null;
            // The description is taken at the moment the autosave is written, so it matches what
            // the file holds.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = SaveTests.DescribeRelations(game);
            return loaded =>
            {
                // After contact neither direction may still be in the Unknown state; the two
                // asserts check each side's view on its own.
                Assert.Contains(saved, line => line.StartsWith("0-1 ") && !line.Contains(DiplomaticRelationState.Names.Unknown.ToString()));
                Assert.Contains(saved, line => line.StartsWith("1-0 ") && !line.Contains(DiplomaticRelationState.Names.Unknown.ToString()));
                Assert.Equal(saved, SaveTests.DescribeRelations(loaded));
                // The same discovery posted in the loaded game must be refused, since the loaded
                // relation already records the meeting.
                Assert.False(ArmyUnitTests.Post(loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController, new OrderNotifyEmpireDiscovery(0, 1, city.WorldPosition)));
                // Relations are fully checked at load time, so the after-turn check is empty.
                return () => { };
            };
        }

        /// <summary>
        /// Each major empire's relation toward each empire: its state, the turn the state began, its score and abilities.
        /// </summary>
        private static List<string> DescribeRelations(global::Game game)
        {
            // One line per relation, as "owner-other state@turn score=... abilities"; a relation
            // with no state prints an empty name, since `string.Format` writes null as empty.
            return game.Empires.OfType<MajorEmpire>().SelectMany(empire => empire.GetAgency<DepartmentOfForeignAffairs>().DiplomaticRelations).Select(relation => string.Format("{0}-{1} {2}@{3} score={4} {5}", relation.OwnerEmpireIndex, relation.OtherEmpireIndex, (relation.State != null) ? relation.State.Name.ToString() : null, relation.TurnAtTheBeginningOfTheState, relation.Score, string.Join(" ", relation.DiplomaticAbilities.Select(ability => ability.Name)))).ToList();
        }

        // Part 2: the contracts (GUID, empires, state, terms); a proposed one refused after the load.
        // The human proposes the AI war, which the AI signs at its turn; the AI proposes peace back, left unanswered.
        private static Func<global::Game, Action> Contracts(global::Game game, PlayerController playerController, City city)
        {
            global::Empire human = (global::Empire)playerController.Empire;
            MajorEmpire ai = (MajorEmpire)game.Empires[1];
            DiplomaticContract war = null;
            // The contract is built through a callback, not returned, so the loop below pumps
            // frames until the callback has set `war`.
            human.GetAgency<DepartmentOfForeignAffairs>().PreFillContract(ai, made => war = made, DiplomaticRelationState.Names.War);
            // The 200-frame cap stops the wait; a contract never made leaves `war` null, and the
            // next post then fails.
            for (int frame = 0; frame < 200 && war == null; frame++)
            {
                EngineLoop.Update();
            }

            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeDiplomaticContractState(war, DiplomaticContractState.Proposed)));
            // Ending the turn gives the AI its turn, at which it answers the proposal; the saved
            // text later expects the war as Signed.
            ArmyUnitTests.EndTurn(game);
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderCreateDiplomaticContract(ai, human)));
            DiplomaticContract peace;
            // The contract the AI just created is looked up as the active one between the pair, so
            // its GUID can be matched after the load.
            Assert.True(game.GetService<IDiplomacyService>().TryGetActiveDiplomaticContract(ai, human, out peace));
            DiplomaticTermDiplomaticRelationStateDefinition definition = (DiplomaticTermDiplomaticRelationStateDefinition)Databases.GetDatabase<DepartmentOfForeignAffairs.ConstructibleElement>(false).GetValue("DiplomaticTermPeace");
            // The peace term is added with the AI as both the term's owner and provider and the
            // human as receiver, giving the "1>0" seen in the expected text.
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractTermsCollection(peace, new[] { DiplomaticTermChange.Add(new DiplomaticTermDiplomaticRelationState(definition, ai, ai, human)) })));
            Assert.True(ArmyUnitTests.Post(ai.PlayerControllers.AI, new OrderChangeDiplomaticContractState(peace, DiplomaticContractState.Proposed)));
            string[] saved = null;
            IGameSerializationService serialization = Services.GetService<IGameSerializationService>();
            // Kept in a variable, not as an inline lambda, so the checker can detach it from the
            // service.
            EventHandler<GameSavingEventArgs> saving = (sender, e) => saved = SaveTests.Describe(game.GetService<IDiplomaticContractRepositoryService>());
            serialization.GameSaving += saving;
            return loaded =>
            {
                serialization.GameSaving -= saving;
                // Worked reading: "0>0>1" means initiated by empire 0, proposed by 0, received by
                // 1. "Signed" is the state. The term has class
                // `DiplomaticTermDiplomaticRelationState`, definition `ColdWarToWar`, index 0, and
                // is provided by 0 to 1.
                Assert.Contains(war.GUID + " 0>0>1 Signed DiplomaticTermDiplomaticRelationState:ColdWarToWar:0:0>1", saved);
                Assert.Contains(peace.GUID + " 1>1>0 Proposed DiplomaticTermDiplomaticRelationState:DiplomaticTermPeace:0:1>0", saved);
                // The whole list, ordered by GUID, must be identical in the loaded game, not only
                // these two contracts.
                Assert.Equal(saved, SaveTests.Describe(loaded.GetService<IDiplomaticContractRepositoryService>()));
                PlayerController loadedController = loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
                DiplomaticContract loadedPeace;
                Assert.True(loaded.GetService<IDiplomaticContractRepositoryService>().TryGetValue(peace.GUID, out loadedPeace));
                // The loaded contract is fetched by the saved GUID, so its refusal acts on the
                // object the repository rebuilt.
                Assert.True(ArmyUnitTests.Post(loadedController, new OrderChangeDiplomaticContractState(loadedPeace, DiplomaticContractState.Refused)));
                Assert.Equal(DiplomaticContractState.Refused, loadedPeace.State);
                // Once refused, the contract can no longer be moved to Signed, and the post is
                // rejected.
                Assert.False(ArmyUnitTests.Post(loadedController, new OrderChangeDiplomaticContractState(loadedPeace, DiplomaticContractState.Signed)));
                return () => { };
            };
        }

        /// <summary>
        /// Each contract (GUID, the empires which initiated, proposes and receives, state) with its terms (class,
        /// definition, index, the empires which provide and receive).
        /// </summary>
        private static string[] Describe(IDiplomaticContractRepositoryService contracts)
        {
            // The always-true predicate returns every contract; ordering by the GUID's numeric
            // value makes the list independent of the repository's order.
            return contracts.FindAll(contract => true).OrderBy(contract => (ulong)contract.GUID).Select(contract => string.Format("{0} {1}>{2}>{3} {4} {5}", contract.GUID, contract.EmpireWhichInitiated.Index, contract.EmpireWhichProposes.Index, contract.EmpireWhichReceives.Index, contract.State, string.Join(" ", contract.Terms.Select(term => term.GetType().Name + ":" + term.Definition.Name + ":" + term.Index + ":" + term.EmpireWhichProvides.Index + ">" + term.EmpireWhichReceives.Index)))).ToArray();
        }

        // Part 3: the heroes, where they were (a city, an army, none), their level, experience and locks.
        // A hero in a garrison is saved once (a garrison writes its standard units only) and is locked there after the load.
        private static Func<global::Game, Action> Heroes(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
            // Two heroes are generated so one can be placed in a city and the other left
            // unassigned with raised stats.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            // The first hero is assigned to the city, and the cooldown set next is what
            // `LockedRemainingTurns` later reports.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeHeroAssignment(empire.Index, education.Heroes[0].GUID, city.GUID)));
            education.Heroes[0].SetPropertyBaseValue(SimulationProperties.HeroAssignmentCooldown, 3f);
            education.Heroes[1].SetPropertyBaseValue(SimulationProperties.Level, 2f);
            education.Heroes[1].SetPropertyBaseValue(SimulationProperties.UnitExperience, 7f);
            // A hero outside any garrison is written with `GameEntityGUID.Zero` as its place, so
            // both cases give comparable text.
            Func<Unit, string> describe = hero => string.Format("{0} in {1}: level {2}, experience {3}, locked {4}", hero.GUID, (hero.Garrison != null) ? hero.Garrison.GUID : GameEntityGUID.Zero, hero.Level, hero.GetPropertyValue(SimulationProperties.UnitExperience), DepartmentOfEducation.LockedRemainingTurns(hero));
            List<string> saved = null;
            // Heroes are described in list order, so the loaded list must keep the same order to
            // compare equal.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = education.Heroes.Select(describe).ToList();
            return loaded =>
            {
                global::Empire loadedEmpire = loaded.Empires[empire.Index];
                List<Unit> heroes = loadedEmpire.GetAgency<DepartmentOfEducation>().Heroes;
                City loadedCity = loadedEmpire.GetAgency<DepartmentOfTheInterior>().Cities.Single();
                Assert.Equal(saved, heroes.Select(describe));
                // The garrisoned hero must be the city's `Hero` and not also one of its standard
                // units, or it would be read back twice.
                Assert.Same(heroes[0], loadedCity.Hero);
                Assert.DoesNotContain(heroes[0], loadedCity.StandardUnits);
                Assert.Null(heroes[1].Garrison);
                Assert.Equal(2, heroes[1].Level);
                // Each loaded hero must be registered under its GUID, and the registered entity
                // must be the very object in the hero list.
                Assert.All(heroes, hero => { IGameEntity registered; Assert.True(loaded.GetService<IGameEntityRepositoryService>().TryGetValue(hero.GUID, out registered)); Assert.Same(hero, registered); });
                // The lock holds: the hero cannot leave the city; it counts down at the turn's end.
                Assert.False(ArmyUnitTests.Post(loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController, new OrderChangeHeroAssignment(empire.Index, heroes[0].GUID, GameEntityGUID.Zero)));
                // Read before the turn ends so the after-turn check can expect exactly one turn
                // less.
                int locked = DepartmentOfEducation.LockedRemainingTurns(heroes[0]);
                Assert.True(locked > 0);
                return () => Assert.Equal(locked - 1, DepartmentOfEducation.LockedRemainingTurns(heroes[0]));
            };
        }

        // Part 4: the market's offers (one bought after the load), its tendencies and past transactions.
        private static Func<global::Game, Action> Market(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            // The 3 research sold next are given first, so the sale does not depend on the
            // empire's stock.
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireResearch, 3f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableResource(empire.Index, "EmpireResearch", 3f)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, city.WorldPosition, "UnitDesignSoldier")));
            // The newest army holds the single soldier spawned just before; its unit is put up for
            // sale.
            Unit unit = empire.GetAgency<DepartmentOfDefense>().Armies.Last().StandardUnits.Single();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSelloutTradableUnits(empire.Index, new[] { unit.GUID })));
            // The save is written at the turn's end; the next turn's begin, in the game as in the loaded one, then moves
            // each category's tendency toward zero: the loaded game is compared with the game at that begin.
            List<string> saved = null;
            // Every raised event passes through, but only `EventBeginTurn` replaces `saved`; any
            // other event keeps the previous value.
            Services.GetService<Cyrotor.Unity.Event.IEventService>().EventRaise += (sender, e) => saved = (e.RaisedEvent is EventBeginTurn) ? SaveTests.DescribeMarket(game) : saved;
            return loaded =>
            {
                Assert.Equal(saved, SaveTests.DescribeMarket(loaded));
                // Lines follow `DescribeMarket`'s format "class what xQuantity uid price", so this
                // is the research offer of quantity 3.
                Assert.Contains(saved, line => line.StartsWith("TradableResource EmpireResearch x3 "));
                Assert.Contains(saved, line => line.StartsWith("TradableUnit UnitDesignSoldier x1 "));
                // Past transactions are written as "type empire turn ..."; the two sales made by
                // empire 0 give two lines starting "Sellout 0 ".
                Assert.Equal(2, saved.Count(line => line.StartsWith("Sellout 0 ")));
                global::Empire buyer = loaded.Empires[empire.Index];
                ITradeManagementService market = loaded.GetService<ITradeManagementService>();
                List<ITradable> tradables;
                Assert.True(market.TryGetTradables("TradableUnit", out tradables));
                // Enough money is given so the buyout below does not fail for lack of funds.
                buyer.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(buyer, DepartmentOfTheTreasury.Resources.EmpireMoney, 500f);
                Assert.True(ArmyUnitTests.Post(loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController, new OrderBuyoutTradable(empire.Index, tradables.Single().UID, 1f)));
                ITradable gone;
                // A bought offer leaves the market and can no longer be found by its UID.
                Assert.False(market.TryGetTradableByUID(tradables.Single().UID, out gone));
                // The bought unit keeps its GUID and is placed among the city's standard units.
                Assert.Contains(buyer.GetAgency<DepartmentOfTheInterior>().Cities.Single().StandardUnits, bought => bought.GUID == unit.GUID);
                return () => { };
            };
        }

        /// <summary>
        /// The market's offers (class, what, quantity, buyout price), the categories' tendencies and the past transactions.
        /// </summary>
        private static List<string> DescribeMarket(global::Game game)
        {
            ITradeManagementService market = game.GetService<ITradeManagementService>();
            List<TradableCategoryDefinition> categories;
            market.TryGetTradableCategories(out categories);
            List<string> lines = new List<string>();
            foreach (TradableCategoryDefinition category in categories)
            {
                List<ITradable> tradables;
                TradableCategoryTendency tendency;
                if (market.TryGetTradableCategoryState(category.Name, out tendency))
                {
                    // A category's tendency line is written only when the market returns a state
                    // for it.
                    lines.Add(string.Format("{0} tendency {1} {2}", category.Name, tendency.Value, tendency.Flags));
                }

                market.TryGetTradables(category.Name, out tradables);
                foreach (ITradable tradable in tradables)
                {
                    string what;
                    // The name is taken as seen by the first empire; the call's success flag is
                    // not checked, and `what` is written as it comes.
                    tradable.TryGuiElementName(game.Empires[0], out what);
                    // The buyout price is computed for the first empire, so the same empire must
                    // see the same price in both games.
                    lines.Add(string.Format("{0} {1} x{2} {3} {4}", tradable.GetType().Name, what, tradable.Quantity, tradable.UID, tradable.GetPriceWithSalesTaxes(TradableTransactionType.Buyout, game.Empires[0], 1f)));
                }
            }

            // Past transactions are appended after every category, in the order the market returns
            // them.
            lines.AddRange(market.GetPastTransactions().Select(transaction => string.Format("{0} {1} {2} {3} x{4} {5}", transaction.Type, transaction.EmpireIndex, transaction.Turn, transaction.GuiElementReferenceName, transaction.Quantity, transaction.Price)));
            return lines;
        }

        // Part 5: the explored tiles of each empire.
        private static Func<global::Game, Action> Exploration(global::Game game, PlayerController playerController, City city)
        {
            short[] saved = null;
            // `ToArray` copies the map's data at save time, so exploring after the save cannot
            // change the saved values.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = game.World.GetMap<Cyrotor.Utilities.Maps.GridMap<short>>(WorldAtlas.Maps.Exploration).Data.ToArray();
            return loaded =>
            {
                // The loaded map's data is compared element by element with the copy.
                Assert.Equal(saved, loaded.World.GetMap<Cyrotor.Utilities.Maps.GridMap<short>>(WorldAtlas.Maps.Exploration).Data);
                return () => { };
            };
        }

        // Part 6: an army on its way walks on at the first turn after the load.
        private static Func<global::Game, Action> Moves(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            // The armies are listed before the spawn so `Except` can find the single new one.
            List<Army> armies = empire.GetAgency<DepartmentOfDefense>().Armies.ToList();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, city.WorldPosition, "UnitDesignSoldier")));
            Army army = empire.GetAgency<DepartmentOfDefense>().Armies.Except(armies).Single();
            GameEntityGUID guid = army.GUID;
            // The destination comes from `ArmyUnitTests.FindReachable` for this army, so the go-to
            // below has a path to follow.
            WorldPosition destination = ArmyUnitTests.FindReachable(game, army, 12, 14);
            // A go-to whose instruction guards on arrival: the army is on its way, and its instruction is pending.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGoToAndExecute(empire.Index, guid, "ArmyActionGuard", destination, GameEntityGUID.Zero)));
            string[] saved = null;
            // The army's tile, its path and all pending instructions are captured at save time.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = SaveTests.Moves(game, guid);
            return loaded =>
            {
                Assert.Equal(saved, SaveTests.Moves(loaded, guid));
                Army walking = loaded.Empires[0].GetAgency<DepartmentOfDefense>().GetArmy(guid);
                // The army's position is looked up on its own saved path to see how far it has
                // walked.
                int index = Array.IndexOf(walking.WorldPath.WorldPositions, walking.WorldPosition);
                // An index from 1 to Length-2 means it has left the start but not arrived. For
                // example, a path of length 10 allows 1 to 8.
                Assert.InRange(index, 1, walking.WorldPath.Length - 2);
                // `Single` fails unless exactly one pending instruction belongs to this army in
                // the loaded game.
                ArmyGoToInstruction instruction = loaded.Empires[0].GetAgency<DepartmentOfTransportation>().ArmiesWithPendingGoToInstructions.Single(pending => pending.ArmyGUID == guid);
                return () =>
                {
                    // After the first turn past the load, the army must stand further along its
                    // path than at load time.
                    Assert.True(Array.IndexOf(walking.WorldPath.WorldPositions, walking.WorldPosition) > index);
                    Assert.True(instruction.IsMoving);
                };
            };
        }

        /// <summary>
        /// The army's tile and path, then each empire's pending go-to instructions (class, army, path).
        /// </summary>
        private static string[] Moves(global::Game game, GameEntityGUID guid)
        {
            // The army is looked up in empire 0 only; the spawn above was made for the active
            // player's empire.
            Army army = game.Empires[0].GetAgency<DepartmentOfDefense>().GetArmy(guid);
            // Empires without a transportation agency are skipped, so the list holds only
            // instructions that exist.
            IEnumerable<ArmyGoToInstruction> pending = game.Empires.Select(empire => empire.GetAgency<DepartmentOfTransportation>()).Where(agency => agency != null).SelectMany(agency => agency.ArmiesWithPendingGoToInstructions);
            // The first line is the army's tile and path. Then comes one line per instruction; a
            // plain go-to has no action name, and `?.` gives null, which is concatenated as empty.
            return new[] { army.WorldPosition + " " + string.Join(",", army.WorldPath.WorldPositions) }.Concat(pending.Select(instruction => instruction.GetType().Name + " " + instruction.ArmyGUID + " " + (instruction as ArmyGoToAndExecuteInstruction)?.ArmyActionName + " " + string.Join(",", instruction.WorldPath.WorldPositions))).ToArray();
        }

        // Part 7: a governed city's workers are placed at the first turn after the load.
        private static Func<global::Game, Action> Governor(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfTheInterior interior = empire.GetAgency<DepartmentOfTheInterior>();
            float growthMin, growthMax;
            // The lower growth limit for 3f is transferred as city growth, and the population is
            // recomputed from it; the checks expect 3 workers in total.
            interior.GetGrowthLimits(3f, out growthMin, out growthMax);
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(city, DepartmentOfTheTreasury.Resources.CityGrowth, growthMin);
            interior.ComputeCityPopulation(city);
            // Choosing a speciality puts the city under its governor, whose AI entity the loaded
            // game must activate.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderChangeAdministrationSpeciality(city.GUID, "Increase_UnitProduction")));
            return loaded =>
            {
                PlayerController loadedController = loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
                City governed = loaded.Empires[empire.Index].GetAgency<DepartmentOfTheInterior>().Cities.Single();
                Assert.Equal("Increase_UnitProduction", governed.AdministrationSpeciality.ToString());
                // The loaded AI player for this empire must hold exactly one city entity, and it
                // must be active.
                Assert.True(AIPlayerTests.Player((global::MajorEmpire)loaded.Empires[empire.Index]).AIEntities.OfType<AIEntity_City>().Single().Active);
                // Every worker not already on dust is moved to dust, so before the turn all 3 sit
                // there.
                foreach (Cyrotor.StaticString name in AILayer_AmasCity.PopulationAgentNames.Where(name => name != SimulationProperties.DustPopulation && governed.GetPropertyValue(name) > 0f))
                {
                    Assert.True(ArmyUnitTests.Post(loadedController, new OrderMovePopulation(empire.Index, governed.GUID, name, SimulationProperties.DustPopulation, (int)governed.GetPropertyValue(name))));
                }

                // The worker split right after the moves, taken as the baseline for the after-turn
                // check.
                float[] placed = AILayer_AmasCity.PopulationAgentNames.Select(name => governed.GetPropertyValue(name)).ToArray();
                Assert.Equal(3f, governed.GetPropertyValue(SimulationProperties.DustPopulation));
                return () =>
                {
                    float[] split = AILayer_AmasCity.PopulationAgentNames.Select(name => governed.GetPropertyValue(name)).ToArray();
                    // A different split after the turn shows the governor placed workers; the
                    // unchanged sum of 3 shows none were lost.
                    Assert.NotEqual(placed, split);
                    Assert.Equal(3f, split.Sum());
                };
            };
        }

        /// <summary>
        /// In a new game each part sets up what it saves (a quest in progress, a design of the
        /// empire's own with an army of it, a hero's unlocked skill, a booster on the city); the turn's end autosaves, and
        /// the game loaded from that save (--load) reaches its turn with each part back, and goes on from there.
        /// </summary>
        [Fact]
        public void ASavedGameKeepsItsDesignsSkillsBoostersAndQuests()
        {
            // Parts run in order; `Quests` ends a turn during its own setup, before the other
            // parts set up and before the save.
            SaveTests.SaveAndLoad(SaveTests.Quests, SaveTests.Designs, SaveTests.Skills, SaveTests.Boosters);
        }

        // Part 1: a quest in progress completes when its condition is met after the load.
        // The human researches the parley: QuestParley begins at the next turn's start; after the load an army parleys with a village.
        private static Func<global::Game, Action> Quests(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfScience.ConstructibleElement technology;
            Assert.True(DepartmentOfScience.TryGetTechnology("TechnologyDefinitionMapActionParley", out technology));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderQueueResearch(empire.Index, technology)));
            // Research is given after queuing so the technology can be completed by the turn's end
            // that follows.
            empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireResearch, 20f);
            ArmyUnitTests.EndTurn(game);
            // The quest must already be running before the save, so the load has an in-progress
            // quest to read back.
            Assert.True(game.GetService<IQuestManagementService>().IsQuestRunningForEmpire("QuestParley", empire));
            return loaded =>
            {
                global::Empire loadedEmpire = loaded.Empires[empire.Index];
                PlayerController loadedController = loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
                QuestJournal journal = loadedEmpire.GetAgency<DepartmentOfInternalAffairs>().QuestJournal;
                // Exactly one in-progress `QuestParley` must be in the loaded journal; its object
                // is kept for the after-turn check.
                Quest quest = journal.Read(QuestState.InProgress).Single(inProgress => (string)inProgress.QuestDefinition.Name == "QuestParley");
                Village village = loaded.World.Regions.Where(region => region.MinorEmpire != null).SelectMany(region => region.MinorEmpire.GetAgency<BarbarianCouncil>().Villages).First();
                List<Army> armies = loadedEmpire.GetAgency<DepartmentOfDefense>().Armies.ToList();
                // The predicate itself posts the spawn, so neighbour tiles are tried in turn until
                // one spawn is accepted; `Assert.Contains` stops at the first match.
                Assert.Contains(village.WorldPosition.GetNeighbours(loaded.World.WorldParameters), position => ArmyUnitTests.Post(loadedController, new OrderSpawnArmy(empire.Index, position, "UnitDesignSoldier")));
                // Exactly one new army must result, the one next to the village.
                Army army = loadedEmpire.GetAgency<DepartmentOfDefense>().Armies.Except(armies).Single();
                Ticket ticket;
                ((ArmyAction_Parley)Databases.GetDatabase<ArmyAction>(false).GetValue("ArmyActionParley")).Execute(army, loadedController, out ticket, null, village.PointOfInterest);
                // The parley order is processed asynchronously; the wait returns once its ticket
                // has a response.
                EmpireCityTests.WaitFor(ticket);
                Assert.Equal(PostOrderResponse.Processed, ticket.PostOrderResponse);
                return () =>
                {
                    // The quest object read at load must now be in the completed list, with its
                    // first step completed.
                    Assert.Contains(quest, journal.Read(QuestState.Completed));
                    Assert.Equal(QuestState.Completed, quest.StepStates[0]);
                };
            };
        }

        // Part 2: the empire's own design, and the army of it, are back; the loaded game reaches its turn.
        private static Func<global::Game, Action> Designs(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
            // As the design screen posts it: a new design of a body, a sword in its accessory slot, named by the player.
            UnitDesign editable = new UnitDesign("EditableUnitDesign") { UnitBodyDefinitionReference = new Cyrotor.Unity.Xml.XmlNamedReference("UnitBodySoldier"), UserDefinedName = "Pikeman" };
            editable.UnitEquipmentSet.Slots = new[] { new UnitEquipmentSet.Slot { Name = "Accessory0", SlotType = UnitEquipmentSet.AccessoryType, ItemName = "ItemSword" } };
            // The created design is stored under the empire's user-defined designs, so it is
            // fetched again from there instead of using `editable`.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderCreateUnitDesign(empire.Index, editable)));
            UnitDesign pikeman = defense.UserDefinedUnitDesigns.Single(design => design.UserDefinedName == "Pikeman");
            List<Army> armies = defense.Armies.ToList();
            // Two units of the new design, so one can be retrofitted and the other left on the old
            // revision.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderSpawnArmy(empire.Index, city.WorldPosition, pikeman.Name, pikeman.Name)));
            Army army = defense.Armies.Except(armies).Single();
            // A revision of it: one unit is retrofitted, the other stays on the outdated design.
            Assert.True(ArmyUnitTests.Post(playerController, new OrderEditUnitDesign(empire.Index, pikeman)));
            Assert.True(ArmyUnitTests.Post(playerController, new OrderRetrofitUnit(empire.Index, army.StandardUnits[0].GUID)));
            // The revision's text is captured after the edit and the retrofit, to compare with the
            // loaded design.
            string revision = defense.UserDefinedUnitDesigns.Single(design => design.UserDefinedName == "Pikeman").ToString();
            GameEntityGUID guid = army.GUID;
            return loaded =>
            {
                // The loaded game must have reached the client's main turn state, not stopped in
                // an earlier state.
                Assert.IsType<GameClientState_Turn_Main>((Services.GetService<IEndTurnService>() as IEndTurnControl).LastGameClientState);
                DepartmentOfDefense loadedDefense = loaded.Empires[empire.Index].GetAgency<DepartmentOfDefense>();
                UnitDesign design = loadedDefense.UserDefinedUnitDesigns.Single(each => each.UserDefinedName == "Pikeman");
                Assert.Equal(revision, design.ToString());
                // The equipment slots must compare equal to those of the original design object.
                Assert.Equal(pikeman.UnitEquipmentSet.Slots, design.UnitEquipmentSet.Slots);
                Army loadedArmy = loadedDefense.GetArmy(guid);
                // The retrofitted unit must point at the very design object found in the loaded
                // list.
                Assert.Same(design, loadedArmy.StandardUnits[0].UnitDesign);
                // The old revision is kept as an outdated design with the same name, and the
                // second unit still uses it.
                UnitDesign outdated = loadedDefense.GetOutdatedUnitDesignsAsEnumerable().Single(each => each.Name == pikeman.Name);
                Assert.Equal(pikeman.ToString(), outdated.ToString());
                Assert.Same(outdated, loadedArmy.StandardUnits[1].UnitDesign);
                // The next design gets a model number of its own, past the loaded one.
                Assert.True(ArmyUnitTests.Post(loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController, new OrderCreateUnitDesign(empire.Index, editable)));
                // A further design created in the loaded game must get a model number above the
                // loaded design's.
                uint model = loadedDefense.UserDefinedUnitDesigns.Last().Model;
                Assert.True(model > design.Model);
                // Its model number must also be unique among all registered designs.
                Assert.Single(loadedDefense.GetRegisteredUnitDesignsAsEnumerable(), each => each.Model == model);
                return () => { };
            };
        }

        // Part 3: a hero's unlocked skill stays unlocked, with its descriptors and spent points once; the same level is
        // refused again, the next one is not (the hero has the points for both).
        private static Func<global::Game, Action> Skills(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            List<Unit> heroes = empire.GetAgency<DepartmentOfEducation>().Heroes;
            // The heroes' GUIDs before the order, so the single new hero can be told apart.
            List<GameEntityGUID> others = heroes.Select(other => other.GUID).ToList();
            Assert.True(ArmyUnitTests.Post(playerController, new OrderGenerateHero(empire.Index)));
            Unit hero = heroes.Single(candidate => !others.Contains(candidate.GUID));
            // Two skill points let the hero unlock level 0 now and level 1 after the load.
            hero.SetPropertyBaseValue(SimulationProperties.MaximumSkillPoints, 2f);
            Assert.True(ArmyUnitTests.Post(playerController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 0)));
            string saved = null;
            // The skill level, points spent and descriptor names are captured at save time.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = SaveTests.DescribeSkills(hero);
            return loaded =>
            {
                PlayerController loadedController = loaded.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
                Unit loadedHero = loaded.Empires[empire.Index].GetAgency<DepartmentOfEducation>().Heroes.Single(candidate => candidate.GUID == hero.GUID);
                Assert.Equal(0, loadedHero.GetSkillLevel("UnitSkillCommander"));
                Assert.Equal(saved, SaveTests.DescribeSkills(loadedHero));
                // The level already unlocked is refused again after the load.
                Assert.False(ArmyUnitTests.Post(loadedController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 0)));
                Assert.True(ArmyUnitTests.Post(loadedController, new OrderUnlockUnitSkillLevel(empire.Index, hero.GUID, "UnitSkillCommander", 1)));
                return () => Assert.Equal(1, loadedHero.GetSkillLevel("UnitSkillCommander"));
            };
        }

        /// <summary>
        /// The descriptor names are listed in full, so a descriptor added twice by the load would
        /// change the text.
        /// </summary>
        private static string DescribeSkills(Unit hero)
        {
            return string.Format("level {0}, spent {1}, {2}", hero.GetSkillLevel("UnitSkillCommander"), hero.GetPropertyValue(SimulationProperties.SkillPointsSpent), string.Join(" ", hero.SimulationObject.DescriptorHolders.Select(holder => holder.Descriptor.Name)));
        }

        // Part 4: a booster is active on the city with its turns left, and counts down from there until it ends.
        private static Func<global::Game, Action> Boosters(global::Game game, PlayerController playerController, City city)
        {
            global::Empire empire = (global::Empire)playerController.Empire;
            float industry = city.GetPropertyValue(SimulationProperties.CityIndustry);
            // The target GUID is set on the order after it is built, here to the city.
            OrderBuyoutAndActivateBooster order = new OrderBuyoutAndActivateBooster(empire.Index, "BoosterSacrificePopulation", 0UL);
            order.TargetGUID = (ulong)city.GUID;
            Assert.True(ArmyUnitTests.Post(playerController, order));
            // The active booster object is kept so its GUID can be found in the loaded repository.
            Booster booster = empire.GetAgency<DepartmentOfPlanificationAndDevelopment>().GetActiveBooster("BoosterSacrificePopulation");
            float[] saved = null;
            // The booster's remaining turns and the city's industry are captured at save time.
            Services.GetService<IGameSerializationService>().GameSaving += (sender, e) => saved = new[] { booster.GetPropertyValue(SimulationProperties.RemainingTime), city.GetPropertyValue(SimulationProperties.CityIndustry) };
            return loaded =>
            {
                // At the save the booster has 4 turns left and adds 2 to the city's industry.
                Assert.Equal(new[] { 4f, industry + 2f }, saved);
                DepartmentOfPlanificationAndDevelopment planification = loaded.Empires[empire.Index].GetAgency<DepartmentOfPlanificationAndDevelopment>();
                City loadedCity = loaded.Empires[empire.Index].GetAgency<DepartmentOfTheInterior>().Cities.Single(candidate => candidate.GUID == city.GUID);
                Booster active = planification.GetActiveBooster("BoosterSacrificePopulation");
                IGameEntity registered;
                // The loaded booster must be registered under the saved GUID and be the same
                // object the department reports as active.
                Assert.True(loaded.GetService<IGameEntityRepositoryService>().TryGetValue(booster.GUID, out registered));
                Assert.Same(active, registered);
                Assert.Same(loadedCity, active.Target);
                Assert.Equal(saved, new[] { active.GetPropertyValue(SimulationProperties.RemainingTime), loadedCity.GetPropertyValue(SimulationProperties.CityIndustry) });
                return () =>
                {
                    // One turn has ended since the load, so for example 4 saved turns leave 3.
                    Assert.Equal(saved[0] - 1f, active.GetPropertyValue(SimulationProperties.RemainingTime));
                    // With 3 left, the loop ends two turns, at 3 and at 2, leaving the booster
                    // with 1.
                    for (float left = saved[0] - 1f; left > 1f; left--)
                    {
                        ArmyUnitTests.EndTurn(loaded);
                    }

                    // Industry is read while the booster is still active, so its end can be
                    // measured.
                    industry = loadedCity.GetPropertyValue(SimulationProperties.CityIndustry);
                    ArmyUnitTests.EndTurn(loaded);
                    Assert.Empty(planification.GetActiveBoosters());
                    // The last turn ends the booster, which leaves no active booster and takes
                    // away its 2 industry.
                    Assert.Equal(industry - 2f, loadedCity.GetPropertyValue(SimulationProperties.CityIndustry));
                };
            };
        }

        /// <summary>
        /// Starts a new game with a city; each part sets up what it saves, in order, and the turn's end autosaves. The game
        /// loaded from that save (--load) is given to each part, which checks it and returns what it checks once the first
        /// turn after the load has ended.
        /// </summary>
        private static void SaveAndLoad(params Func<global::Game, PlayerController, City, Func<global::Game, Action>>[] setUps)
        {
            EngineLoop.Reset();
            string autosave = Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, "%AutoSaveFileName.zip");
            string copy = Path.Combine(Path.GetTempPath(), "SaveTests-" + Guid.NewGuid().ToString("N") + ".zip");
            File.Delete(autosave);
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            PlayerController playerController = game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
            City city = EmpireCityTests.FoundCity(game, playerController);
            // All setups run on the new game, in order, before any save; each returns its checker
            // for the loaded game.
            List<Func<global::Game, Action>> parts = setUps.Select(setUp => setUp(game, playerController, city)).ToList();
            // This turn's end writes the autosave that every part's `GameSaving` handler has just
            // described.
            ArmyUnitTests.EndTurn(game);
            File.Copy(autosave, copy);

            EngineLoop.Reset();
            global::Game loaded = SaveTests.Load(copy);
            // Checkers run in the same order on the loaded game, before any turn passes, and each
            // returns its after-turn check.
            List<Action> afterTurn = parts.Select(part => part(loaded)).ToList();
            // One turn is ended in the loaded game, then every after-turn check runs.
            ArmyUnitTests.EndTurn(loaded);
            afterTurn.ForEach(check => check());
            EngineLoop.Reset();
            File.Delete(copy);
        }

        /// <summary>
        /// Starts a game from the save as the Player's --load does and runs it to the client's main turn state.
        /// </summary>
        internal static global::Game Load(string gameSaveFileName)
        {
            // A bootloader plus a lobby whose options hold the save's file name make the game
            // start from that save.
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            new GameObject("Lobby").AddComponent<player::Player.LobbyOptions>().GameSaveFileName = gameSaveFileName;
            // Frames are pumped until the end-turn control reports the main turn state; at most
            // 20000 frames are tried.
            for (int frame = 0; frame < 20000; frame++)
            {
                EngineLoop.Update();
                // The service may not exist yet in early frames, so a null result just means
                // another frame is needed.
                IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
                if (endTurnControl != null && endTurnControl.LastGameClientState is GameClientState_Turn_Main)
                {
                    break;
                }
            }

            // The running game is returned whether or not the main turn state was reached within
            // the limit.
            return SaveTests.Game();
        }

        private static global::Game Game()
        {
            IGameService gameService = Services.GetService<IGameService>();
            // Null when no game service is registered, or when its game is not a `global::Game`.
            return (gameService == null) ? null : gameService.Game as global::Game;
        }

        /// <summary>
        /// Each empire (money), each major empire's cities (name, position, districts, units) and armies (position,
        /// units), each region's points of interest, then the statistics recording's snapshots with their values.
        /// </summary>
        private static List<string> Describe(global::Game game)
        {
            // Every empire gets a line; only major empires add city and army lines, since the
            // others get an empty list.
            List<string> lines = new List<string>();
            foreach (global::Empire empire in game.Empires)
            {
                lines.Add(string.Format("{0} {1} EmpireMoneyStock={2}", empire.Name, empire.Faction.Name, empire.GetPropertyBaseValue("EmpireMoneyStock")));
                foreach (City city in (empire is MajorEmpire) ? empire.GetAgency<DepartmentOfTheInterior>().Cities : new List<City>().AsReadOnly())
                {
                    // Each city lists its districts as GUID@position:type and level, then its
                    // garrison's units.
                    lines.Add(string.Format("{0} {1} {2} {3}", city.Name, city.WorldPosition, string.Join(" ", city.Districts.Select(district => district.GUID + "@" + district.WorldPosition + ":" + district.Type + district.Level)), SaveTests.Describe(city)));
                }

                foreach (Army army in (empire is MajorEmpire) ? empire.GetAgency<DepartmentOfDefense>().Armies : new List<Army>().AsReadOnly())
                {
                    lines.Add(string.Format("{0} {1} {2}", army.Name, army.WorldPosition, SaveTests.Describe(army)));
                }
            }

            foreach (Region region in game.World.Regions)
            {
                // Each region lists its points of interest as GUID@position:type, in the region's
                // own order.
                lines.Add(string.Format("Region#{0} {1}", region.Index, string.Join(" ", region.PointOfInterests.Select(pointOfInterest => pointOfInterest.GUID + "@" + pointOfInterest.WorldPosition + ":" + pointOfInterest.Type))));
            }

            // The statistics tree is appended last, below the region lines.
            SaveTests.Describe(Services.GetService<IGameStatisticsManagementService>().Snapshot, lines);
            return lines;
        }

        private static string Describe(Garrison garrison)
        {
            // A garrison's standard units only, as GUID:design:health, which is why a city's hero
            // does not appear here.
            return string.Join(" ", garrison.StandardUnits.Select(unit => unit.GUID + ":" + unit.UnitDesign.Name + ":" + unit.GetPropertyValue(SimulationProperties.Health)));
        }

        private static void Describe(Snapshot snapshot, List<string> lines)
        {
            // Keys are sorted, so the line does not depend on the snapshot's own key order.
            lines.Add(snapshot.Name + " " + string.Join(" ", snapshot.KeyValuePairs.OrderBy(pair => pair.Key).Select(pair => pair.Key + "=" + pair.Value)));
            // Children are sorted by name and written after their parent, depth first; a null
            // child list counts as none.
            foreach (Snapshot child in (snapshot.Snapshots ?? new Snapshot[0]).OrderBy(child => child.Name))
            {
                // Recursion writes each child and then that child's own children before moving to
                // the next sibling.
                SaveTests.Describe(child, lines);
            }
        }
    }
}
