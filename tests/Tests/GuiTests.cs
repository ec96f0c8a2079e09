/*
 * xUnit tests that drive the game's GUI frame by frame and check what it shows. Each test resets
 * the engine, then either boots a bare GUI scene through StartGui or starts a full game through
 * TurnLoopTests.StartNewGame. It stands in for the player by wiring a button's or toggle's
 * callback method and target, then calling Click on it. Between steps it advances the engine with
 * EngineLoop.Run or EngineLoop.Update, then asserts on panel visibility, services, the registry or
 * console output. Most tests end with EngineLoop.Reset, so the next test meets no leftover game or
 * panels.
 */
extern alias player;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit does not run tests of one collection in parallel, which these tests need because they
    /// share static services, the engine loop and Application.Version.
    /// </summary>
    [Collection("Engine")]
    public class GuiTests
    {
        [Fact]
        public void APanelRunsItsLifeCycleInOrderAsItIsShownAndHidden()
        {
            Cyrotor.Unity.Gui.IGuiService guiService = GuiTests.StartGui();
            // The panel is built by type and cast back, so its recorded calls can be read;
            // OnInitialize and OnLoad are expected first in the Calls list.
            RecordingPanel panel = (RecordingPanel)GuiScene.CreatePanel(typeof(RecordingPanel), null, null);
            // The service is set before any frames run, so the lifecycle coroutines that run
            // during those frames see it.
            panel.GuiService = guiService;
            // The lifecycle overrides are IEnumerators, so each step only completes as frames run;
            // every check below follows a Run for that reason.
            EngineLoop.Run(3);
            panel.Show("shown");
            EngineLoop.Run(3);
            Assert.True(panel.IsVisible && panel.AgeTransform.Visible);
            panel.Hide(false);
            EngineLoop.Run(3);
            Assert.False(panel.IsVisible || panel.AgeTransform.Visible);
            panel.Unload();

            // The order checked is the order of the calls above; "shown" is the single Show
            // argument recorded by OnShow. OnUnload is synchronous, so it is already in the list
            // without further frames.
            Assert.Equal(new[] { "OnInitialize", "OnLoad", "OnShow shown", "OnHide", "OnUnload" }, panel.Calls);
            // The bootloaded scene's own panels, such as the loading screen, stay registered
            // beside the test panel.
            Assert.NotNull(guiService.GetGuiPanel<LoadingScreen>());
            EngineLoop.Reset();
        }

        [Fact]
        public void RaisedEventsOfAStackableKindGatherInOneListedNotificationAndOthersEachMakeOne()
        {
            GuiTests.StartGui();
            GuiNotificationManager manager = (GuiNotificationManager)Services.GetService<IGuiNotificationService>();
            IEventService eventService = Services.GetService<IEventService>();

            // With the BeginTurn event mapped to the stackable type, the two raised events below
            // gather into one notification.
            manager.GuiNotificationByEvent[EventBeginTurn.Name] = typeof(GuiStackableNotification);
            eventService.Notify(new EventBeginTurn(1));
            eventService.Notify(new EventBeginTurn(2));
            Assert.IsType<GuiStackableNotification>(Assert.Single(manager.GuiNotifications));

            // Remapped to the plain type, each of the next two events makes its own notification:
            // 1 stacked + 2 plain = 3.
            manager.GuiNotificationByEvent[EventBeginTurn.Name] = typeof(global::GuiNotification);
            eventService.Notify(new EventBeginTurn(3));
            eventService.Notify(new EventBeginTurn(4));
            Assert.Equal(3, manager.GuiNotifications.Count);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game every panel of the GUI scene made in code loads and takes the game.
        /// </summary>
        [Fact]
        public void InAStartedGameEveryPanelLoadsAndTakesTheGame()
        {
            EngineLoop.Reset();
            List<string> logged = new List<string>();
            // The handler collects every logged message text while the game starts; it is removed
            // right after, so later logging is not captured.
            Cyrotor.Diagnostics.MessageLoggedEventHandler log = (message) => logged.Add(message.Message);
            Cyrotor.Diagnostics.Diagnostics.MessageLogged += log;
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Diagnostics.Diagnostics.MessageLogged -= log;

            Assert.True(Services.GetService<Cyrotor.Unity.Gui.IGuiService>().IsGuiSceneLoaded);
            // Any line saying a panel "does not load" or "does not take the game" fails the test.
            Assert.DoesNotContain(logged, line => line.Contains("does not load") || line.Contains("does not take the game"));
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a game the pause menu's Options button opens the options modal, whose tabs list the options read off the
        /// settings services (the UI tab the GUI service's HighDefinitionUI); switched latent rows, validated and
        /// confirmed, reach their services and the registry.
        /// </summary>
        [Fact]
        public void ThePauseMenuOpensTheOptionsAndAValidatedChangeReachesTheServiceAndTheRegistry()
        {
            EngineLoop.Reset();
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            GamePauseScreen pauseScreen = guiService.GetGuiPanel<GamePauseScreen>();
            pauseScreen.Show();
            EngineLoop.Run(2);
            // The Options button is wired to the pause screen's OnOptionsCB, the callback the
            // scene binds it to.
            GuiTests.Click(pauseScreen.OptionsButton.GetComponent<AgeControlButton>(), "OnOptionsCB", pauseScreen.gameObject);
            EngineLoop.Run(2);

            OptionsModalPanel optionsPanel = guiService.GetGuiPanel<OptionsModalPanel>();
            Assert.True(optionsPanel.IsVisible);
            // Passing true includes inactive children, so rows on tabs that are not shown are
            // found too.
            OptionAttributeItem[] rows = optionsPanel.TabPanelsContainer.GetComponentsInChildren<OptionAttributeItem>(true);
            // Assert.Subset(superset, subset): every one of the five named options must have a
            // row; other rows may exist.
            Assert.Subset(new HashSet<string>(rows.Select(row => row.Option.PropertyName)), new HashSet<string> { "MasterVolume", "FullScreen", "ActivateDepthOfField", "HighDefinitionUI", "AutoPopupNotificationQuest" });

            IVideoSettingsService videoSettings = Services.GetService<IVideoSettingsService>();
            IGuiSettingsService guiSettings = Services.GetService<IGuiSettingsService>();
            bool fullScreen = videoSettings.FullScreen;
            bool highDefinition = guiSettings.HighDefinitionUI;
            // Only the FullScreen and HighDefinitionUI checkbox rows are clicked, each once, so
            // each value flips exactly once.
            foreach (OptionAttributeCheckbox row in rows.OfType<OptionAttributeCheckbox>().Where(row => row.Option.PropertyName == "FullScreen" || row.Option.PropertyName == "HighDefinitionUI"))
            {
                // The row's tab is picked first: FullScreen lies on "Video", HighDefinitionUI on
                // "UI".
                GuiTests.ClickOptionsTab(optionsPanel, row.Option.PropertyName == "FullScreen" ? "Video" : "UI");
                // The toggle is pointed at the row's own OnSwitchCB before the click, replacing
                // whatever it was wired to.
                row.Toggle.OnSwitchMethod = "OnSwitchCB";
                row.Toggle.OnSwitchObject = row.gameObject;
                row.Toggle.Click();
            }

            // The rows are latent: switching them leaves both services unchanged until the change
            // is validated.
            Assert.Equal(fullScreen, videoSettings.FullScreen);
            Assert.Equal(highDefinition, guiSettings.HighDefinitionUI);
            // Validation raises a confirmation in the message panel; its first button, wired to
            // OnButton1CB, confirms it.
            GuiTests.Click(optionsPanel.ValidateButton, "OnValidateCB", optionsPanel.gameObject);
            EngineLoop.Run(2);
            GuiTests.Click(MessagePanel.Instance.ButtonsProperties.ButtonProperties[0].Button, "OnButton1CB", MessagePanel.Instance.gameObject);
            EngineLoop.Run(2);

            // After confirmation each value is flipped both in its service and in the registry,
            // under "Settings/<tab>/<property>".
            Assert.Equal(!fullScreen, videoSettings.FullScreen);
            Assert.Equal(!fullScreen, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/Video/FullScreen"));
            Assert.Equal(!highDefinition, guiSettings.HighDefinitionUI);
            Assert.Equal(!highDefinition, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>("Settings/UI/HighDefinitionUI"));
            // Confirming also closes the options modal.
            Assert.False(optionsPanel.IsVisible);

            // A message shown while a timed one counts down keeps its text, and the old countdown answers nothing.
            List<MessagePanelResult> answers = new List<MessagePanelResult>();
            // The timed message is shown first and the plain question right after it, so the
            // question replaces it while its countdown is still pending.
            MessagePanel.Instance.ShowWithTimeout("Timed", (sender, e) => answers.Add(e.Result), MessagePanelType.INFORMATIVE, 1);
            MessagePanel.Instance.Show("Question", string.Empty, MessagePanelButtons.YesNo, (sender, e) => answers.Add(e.Result), MessagePanelType.INFORMATIVE);
            // The sixty frames give the first message's countdown time to fire before the checks
            // below.
            EngineLoop.Run(60);
            Assert.True(MessagePanel.Instance.IsVisible);
            Assert.Equal("Question", MessagePanel.Instance.TextProperties.Label.Text);
            // Neither callback has been called: the replaced timed message did not answer, and the
            // question was never answered.
            Assert.Empty(answers);
            MessagePanel.Instance.Hide(true);
            // The changed settings are put back on the services, and ChangeDisplaySettings applies
            // the restored FullScreen value, so later tests start from the original display state.
            guiSettings.HighDefinitionUI = highDefinition;
            videoSettings.FullScreen = fullScreen;
            videoSettings.ChangeDisplaySettings();
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game the overlay shows its panels; the end-turn button ends the turn, and Escape on the world
        /// screen opens the pause screen.
        /// </summary>
        [Fact]
        public void TheEndTurnButtonEndsTheTurnAndEscapeOpensThePauseScreen()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            EngineLoop.Run(5);
            // After five frames all six overlay and world panels must be visible; the message
            // names the first panel that is not.
            foreach (System.Type type in new[] { typeof(GameWorldScreen), typeof(GameOverlayPanel), typeof(ControlBanner), typeof(CurrentQuestPanel), typeof(EndTurnPanel), typeof(NotificationListPanel) })
            {
                Assert.True(guiService.GetGuiPanel(type).IsVisible, type.Name + " is not shown.");
            }

            // The end-turn service is cast to IEndTurnControl to read LastGameClientState, which
            // the loop below polls.
            IEndTurnControl control = (IEndTurnControl)Services.GetService<IEndTurnService>();
            List<string> states = new List<string>();
            // The subscription is made before the click, so the first state change it records is
            // the one the click causes.
            Services.GetService<IEndTurnService>().GameClientStateChange += (sender, e) => states.Add(e.GameClientStateType.Name);
            EndTurnPanel endTurnPanel = guiService.GetGuiPanel<EndTurnPanel>();
            int turn = game.Turn;
            GuiTests.Click(endTurnPanel.EndTurnButton.GetComponent<AgeControlButton>(), "OnEndTurnCB", endTurnPanel.gameObject);
            // The loop is capped at 5000 frames and stops once the turn has advanced and the state
            // is back to GameClientState_Turn_Main; if that never happens, the asserts below fail
            // rather than the test hanging.
            for (int frame = 0; frame < 5000 && !(game.Turn > turn && control.LastGameClientState.GetType().Name == "GameClientState_Turn_Main"); frame++)
            {
                EngineLoop.Update();
            }

            Assert.Equal("GameClientState_Turn_Finished", states[0]);
            Assert.Equal(turn + 1, game.Turn);

            // Escape on the world screen must show the pause screen at once, with no frames run in
            // between.
            WorldViewTests.Press(KeyCode.Escape);
            Assert.True(guiService.GetGuiPanel<GamePauseScreen>().IsVisible);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game a city's growth becomes a notification listed in the notification list; a click on its
        /// item opens its panel.
        /// </summary>
        [Fact]
        public void AGameEventIsListedAsANotificationWhoseItemOpensItsPanel()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            // A city for the active player is needed so that its growth can raise a
            // population-modified event.
            EmpireCityTests.FoundCity(game, game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController);
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            NotificationItem item = null;
            // Up to ten turns are ended; the loop stops at the first listed item whose
            // notification is a GuiNotificationPopulationModified.
            for (int turn = 0; turn < 10 && item == null; turn++)
            {
                ArmyUnitTests.EndTurn(game);
                EngineLoop.Run(5);
                item = guiService.GetGuiPanel<NotificationListPanel>().NotificationTable.GetComponentsInChildren<NotificationItem>().FirstOrDefault(listed => listed.GuiNotification is GuiNotificationPopulationModified);
            }

            Assert.NotNull(item);
            // The item's toggle is pointed at OnToggleEventCB, which opens the notification's
            // panel.
            item.Toggle.OnSwitchMethod = "OnToggleEventCB";
            item.Toggle.Click();
            EngineLoop.Run(2);

            Assert.True(guiService.GetGuiPanel<NotificationPanelPopulationModified>().IsVisible);
            // Opening the notification marks it as read.
            Assert.False(item.GuiNotification.Unread);

            // The end-turn request dismisses the open notification: it closes, its panel hides, no row opens it again.
            GuiNotification dismissed = item.GuiNotification;
            // A request to end the turn must close the open notification; thirty frames let the
            // panel hide.
            Services.GetService<IEndTurnService>().TryToEndTurn();
            EngineLoop.Run(30);
            Assert.False(dismissed.Open);
            Assert.Null(dismissed.RaisedEvent);
            Assert.False(guiService.GetGuiPanel<NotificationPanelPopulationModified>().IsVisible);
            EngineLoop.Reset();
        }

        /// <summary>
        /// In a started game the console runs a typed command and shows its output: Tab completes the command's name,
        /// /ShowMeTheMoney gives money in a Dev build and is closed in a public one, an unknown command is reported.
        /// </summary>
        [Fact]
        public void TheConsoleRunsATypedCommandOpenInTheBuildAndShowsItsOutput()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            global::Empire empire = (global::Empire)game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire;
            DepartmentOfTheTreasury treasury = empire.GetAgency<DepartmentOfTheTreasury>();
            ConsolePanel console = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<ConsolePanel>();
            console.Show();
            EngineLoop.Run(2);

            // Accessibility is set through reflection on the shared Application.Version. The
            // finally block resets it to Public, so no later test runs as a Dev build.
            System.Reflection.PropertyInfo accessibility = typeof(Version).GetProperty("Accessibility");
            accessibility.SetValue(Cyrotor.Unity.Framework.Application.Version, Accessibility.Dev);
            float money = EmpireCityTests.Money(treasury, empire);
            try
            {
                // A lower-case prefix is typed; Tab completes it to the command's full name with
                // its own casing, "/ShowMeTheMoney".
                console.InputTextfield.Type("/showmethem");
                console.SendMessage("OnTabCB", console.InputTextfield.gameObject);
                Assert.Equal("/ShowMeTheMoney", console.InputLabel.Text);
                console.InputTextfield.Validate();
                // In the Dev build, validating the command adds CommandManager.DefaultMoney to the
                // empire's money.
                Assert.Equal(money + global::CommandManager.DefaultMoney, EmpireCityTests.Money(treasury, empire));

                // The same command in the Public build must give nothing, and an unknown command
                // must only be reported.
                accessibility.SetValue(Cyrotor.Unity.Framework.Application.Version, Accessibility.Public);
                console.InputTextfield.Type("/ShowMeTheMoney");
                console.InputTextfield.Validate();
                console.InputTextfield.Type("/NoSuchCommand");
                console.InputTextfield.Validate();
            }
            finally
            {
                accessibility.SetValue(Cyrotor.Unity.Framework.Application.Version, Accessibility.Public);
            }

            // Money is still the start value plus one DefaultMoney, so neither the Public run nor
            // the unknown command changed it.
            Assert.Equal(money + global::CommandManager.DefaultMoney, EmpireCityTests.Money(treasury, empire));
            // The console's output is read as the texts of the labels under its output container.
            string[] lines = console.OutputContainer.GetComponentsInChildren<AgePrimitiveLabel>().Select(line => line.Text).ToArray();
            Assert.Contains("1000 money given to " + empire.Name + ".", lines);
            Assert.Contains("The command '/ShowMeTheMoney' is not open in this build (Public).", lines);
            Assert.Contains("Unknown command '/NoSuchCommand'.", lines);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The loading screen shows as the game launches and hides when the first turn begins; in the game the pause
        /// screen's Quit asks for confirmation in the message panel, which Escape answers with its No: it closes and
        /// the game stays.
        /// </summary>
        [Fact]
        public void TheLoadingScreenShowsAroundTheLaunchAndQuitAsksForConfirmation()
        {
            EngineLoop.Reset();
            // Starting at GameClientState_LaunchGame leaves the game launching, so the loading
            // screen is checked while it is still visible.
            TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_LaunchGame");
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            Assert.True(guiService.GetGuiPanel<LoadingScreen>().IsVisible);
            IEndTurnControl control = (IEndTurnControl)Services.GetService<IEndTurnService>();
            // The frame loop is capped at 5000 frames and stops once the client state reaches
            // GameClientState_Turn_Main.
            for (int frame = 0; frame < 5000 && control.LastGameClientState.GetType().Name != "GameClientState_Turn_Main"; frame++)
            {
                EngineLoop.Update();
            }

            // Two more frames let the loading screen hide and the world screen show.
            EngineLoop.Run(2);
            Assert.False(guiService.GetGuiPanel<LoadingScreen>().IsVisible);
            Assert.True(guiService.GetGuiPanel<GameWorldScreen>().IsVisible);

            GamePauseScreen pauseScreen = guiService.GetGuiPanel<GamePauseScreen>();
            pauseScreen.Show();
            EngineLoop.Run(2);
            GuiTests.Click(pauseScreen.QuitButton.GetComponent<AgeControlButton>(), "OnQuitCB", pauseScreen.gameObject);
            EngineLoop.Run(2);
            Assert.True(MessagePanel.Instance.IsVisible);
            // The confirmation text is compared with the localized string, not a fixed literal.
            Assert.Equal(AgeLocalizer.Instance.LocalizeString("%ConfirmQuitGame"), MessagePanel.Instance.TextProperties.Label.Text);
            WorldViewTests.Press(KeyCode.Escape);
            EngineLoop.Run(2);

            Assert.False(MessagePanel.Instance.IsVisible);
            // After the cancel, the Quit button is enabled and the game service still holds a
            // game.
            Assert.True(pauseScreen.QuitButton.Enable);
            Assert.NotNull(Services.GetService<IGameService>().Game);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The city screen's info panel shows the city's food, industry, science, dust and city points, the largest
        /// filling its gauge.
        /// </summary>
        [Fact]
        public void TheCityInfoPanelShowsTheCitysYields()
        {
            EngineLoop.Reset();
            global::Game game = TurnLoopTests.StartNewGame(-1, new List<string>(), 20000, "GameClientState_Turn_Main");
            City city = EmpireCityTests.FoundCity(game, game.GetService<IPlayerControllerRepositoryService>().ActivePlayerController);
            // Selecting and centering on the city brings up its city screen, whose meta panel
            // holds the info panel read below.
            Services.GetService<global::IViewService>().SelectAndCenter(city, true);
            EngineLoop.Run(5);

            CityInfoPanel panel = Services.GetService<Cyrotor.Unity.Gui.IGuiService>().GetGuiPanel<MetaPanelCity>().CityInfoPanel;
            // The five yields are read in the same order as the panel's value labels and gauges,
            // so the two line up by index.
            float[] yields = new[] { SimulationProperties.CityFood, SimulationProperties.CityIndustry, SimulationProperties.CityScience, SimulationProperties.CityDust, SimulationProperties.CityCityPoint }.Select(property => city.GetPropertyValue(property)).ToArray();
            // At least one yield must be positive, so the largest one has a gauge worth checking.
            Assert.Contains(yields, value => value > 0f);
            Assert.Equal(yields.Select(value => GuiFormater.FormatGui(value)), panel.FidsValues.Select(label => label.Text));
            // IndexOf returns the first index of the maximum: for yields {2, 3, 1, 0, 0} it is 1,
            // so gauge 1 must read 100.
            Assert.Equal(100f, panel.FidsGauges[System.Array.IndexOf(yields, yields.Max())].PercentRight);
            EngineLoop.Reset();
        }

        /// <summary>
        /// The scene wires a button to its panel's callback; a click sends it.
        /// </summary>
        private static void Click(AgeControlButton button, string method, GameObject target)
        {
            // The method and target are set before each click and overwrite any earlier wiring of
            // the button.
            button.OnActivateMethod = method;
            button.OnActivateObject = target;
            button.Click();
        }

        /// <summary>
        /// Picks the tab of the category on the options screen, as a click on its toggle does.
        /// </summary>
        internal static void ClickOptionsTab(OptionsModalPanel optionsPanel, string category)
        {
            // Single throws when no tab or more than one tab has the category, so a missing or
            // duplicated tab fails the calling test.
            OptionsTabToggle tab = optionsPanel.TabTogglesTable.GetComponentsInChildren<OptionsTabToggle>().Single(toggle => toggle.CategoryName == category);
            tab.Toggle.OnSwitchMethod = "OnSwitchCB";
            tab.Toggle.OnSwitchObject = tab.gameObject;
            tab.Toggle.Click();
            // Two frames let the chosen tab's panel show before its rows are clicked.
            EngineLoop.Run(2);
        }

        /// <summary>
        /// Boots a bare GUI scene with no game: resets the engine, adds a Bootloader, runs ten
        /// frames, and asserts that the GUI scene has loaded before returning the GUI service.
        /// </summary>
        private static Cyrotor.Unity.Gui.IGuiService StartGui()
        {
            EngineLoop.Reset();
            new GameObject("Bootloader").AddComponent<global::Bootloader>();
            EngineLoop.Run(10);
            Cyrotor.Unity.Gui.IGuiService guiService = Services.GetService<Cyrotor.Unity.Gui.IGuiService>();
            Assert.True(guiService.IsGuiSceneLoaded);
            return guiService;
        }

        /// <summary>
        /// A GuiPanel that records the name of each lifecycle step in Calls, then hands on to the
        /// base step. Each coroutine override yields the base coroutine, so the base work still
        /// runs after the entry is recorded.
        /// </summary>
        private class RecordingPanel : Cyrotor.Unity.Gui.GuiPanel
        {
            public readonly List<string> Calls = new List<string>();

            protected override IEnumerator OnInitialize()
            {
                this.Calls.Add("OnInitialize");
                yield return base.OnInitialize();
            }

            protected override IEnumerator OnLoad()
            {
                this.Calls.Add("OnLoad");
                yield return base.OnLoad();
            }

            protected override IEnumerator OnShow(params object[] parameters)
            {
                // Only the first Show argument is recorded, so the panel must be shown with at
                // least one argument, as Show("shown") is.
                this.Calls.Add("OnShow " + parameters[0]);
                yield return base.OnShow(parameters);
            }

            protected override IEnumerator OnHide(bool instant)
            {
                this.Calls.Add("OnHide");
                yield return base.OnHide(instant);
            }

            /// <summary>
            /// OnUnload is not a coroutine, so its entry is added as soon as Unload is called.
            /// </summary>
            protected override void OnUnload()
            {
                this.Calls.Add("OnUnload");
                base.OnUnload();
            }
        }
    }
}
