/*
 * These tests drive the manager scene "DangerZone" through a scripted Session that takes text
 * commands (click, pick, drag, keys, frames, send, screen) and returns their printed output.
 * Asserts read either the text dump of the screen or live objects such as Game, Config and
 * CameraControl. Session.Section cuts a dump down to one named UI, so a label that appears on two
 * panels can't satisfy the wrong assert. Many tests change Game.Config or player values partway
 * through, so each later step depends on the state the earlier commands left.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Crucible.Math;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FlowTests
    {
        // Started past the intro, with no incidents, so that the weeks end the same way each run.
        static Session Calm(bool editor = false)
        {
            var s = new Session("DangerZone", editor).SkipIntro();
            // The seed is set after SkipIntro and is global to UnityEngine.Random, so it fixes
            // every draw made by the Run calls that follow in the test.
            UnityEngine.Random.seed = 1;
            foreach (var h in s.Game.Hazards)
            {
                // A zero Probability on each hazard is what keeps a week's end from adding
                // incidents to the counts and cash the tests compare.
                h.Probability = 0;
            }
            // VoluntaryInvolvementChance is the other chance zeroed here, so no employee-driven
            // event changes a week's outcome either.
            s.Game.Config.VoluntaryInvolvementChance = 0;
            return s;
        }

        [Fact]
        public void SummaryShowsCountsAndGraphAndGameOverOffersReplayAndQuit()
        {
            // Because it starts from Calm, the summary counts come only from the commands in this
            // test.
            var s = Calm();
            // One Inspect of the press, then closing the discovery, cancelling the action popup
            // and opening the summary mid-game; the doubled backslash makes the object path
            // stamping\press.
            s.Run("pick stamping\\press", "click InspectButton", "click CloseButton", "click CancelButton",
                "click SummaryButton");
            var summary = Session.Section(s.Screen(), "GameResults");
            Assert.Contains("Frame: Game Summary at Week 1", summary);
            // The single Inspect accounts for both the one hazard identified here and the one
            // Observe & Inspect action checked next.
            Assert.Contains("Label[0]: # of Hazards Identified\n      Count[0]: 1", summary);
            Assert.Contains("Label[3]: # of Observe & Inspect Actions\n      Count[3]: 1", summary);
            Assert.Contains("Label[0]: Net Profit\n      Count[0]: $1,000", summary);
            Assert.Contains("(Label): Hours Spent on Safety Per Week", summary);
            // The graph's 2 matches the one Inspect, whose cost the worker tests show as 2 hours.
            Assert.Contains("(Label): 2", summary);
            // A summary opened mid-game offers no replay; ReplayButton is expected only on the
            // game-over results further down.
            Assert.DoesNotContain("ReplayButton", summary);
            // The GameResults/ prefix scopes the click to the summary's own QuitButton, which
            // closes the summary instead of leaving the level.
            s.Run("click GameResults/QuitButton");
            Assert.DoesNotContain("[GameResults]", s.Screen());

            // MaxTurns is lowered on the running game's Config, so ending week 2 is what triggers
            // game over.
            s.Game.Config.MaxTurns = 2;
            // End week 1, go on from the turn report, then end week 2.
            s.Run("click EndTurnButton", "click NextTurnButton", "click EndTurnButton");
            var over = s.Screen();
            // The game-over popup comes first and hides End Turn; only its OK leads on to the
            // results.
            Assert.Contains("Message: The game is over: it lasts 2 Weeks, and ends sooner", Session.Section(over, "GenericPopup"));
            Assert.DoesNotContain("EndTurnButton", over);
            var results = Session.Section(s.Run("click OKButton", "screen"), "GameResults");
            // The results frame uses the singular "Week" after the number, as the expected text
            // shows.
            Assert.Contains("Frame: Game Over: 2 Week Complete", results);
            Assert.Contains("ReplayButton: Replay", results);
            Assert.Contains("QuitButton: Main Menu", results);

            // Replay reloads the same level and restarts at turn 1 with the intro pages showing
            // again.
            s.Run("click ReplayButton");
            Assert.Equal("DangerZone", Application.loadedLevelName);
            Assert.Equal(1, s.Game.Turn);
            Assert.Contains("[Intro]", s.Screen());

            // MaxTurns is set on the game reached after the reload, so a single End Turn ends this
            // game.
            s.SkipIntro().Game.Config.MaxTurns = 1;
            // End the week, take the game-over OK to reach the results, then QuitButton there
            // loads the main menu.
            s.Run("click EndTurnButton", "click OKButton", "click QuitButton");
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void IntroPagesThenTheTutorialStepByStep()
        {
            // No SkipIntro here, so the intro pages and the tutorial choice are what this test
            // walks through.
            var s = new Session("DangerZone");
            Assert.Contains("Frame: Welcome to the Plant", s.Screen());
            // Each OKButton click moves on one intro page, and the fourth page is the Intro2 panel
            // that offers the tutorial.
            Assert.Contains("Frame: Your Job", s.Run("click OKButton", "screen"));
            Assert.Contains("Frame: Keeping the Business Running", s.Run("click OKButton", "screen"));
            var tools = Session.Section(s.Run("click OKButton", "screen"), "Intro2");
            Assert.Contains("StartTutorial: Start Tutorial", tools);
            Assert.Contains("SkipTutorial: Skip Tutorial", tools);

            var screen = s.Run("click StartTutorial", "screen");
            Assert.Contains("Text: Welcome! This short tutorial", Session.Section(screen, "TutorialPanel"));
            Assert.Contains("Skip: Skip Tutorial", Session.Section(screen, "TutorialPanel"));
            // While the tutorial runs, End Turn is kept out of the status bar until the step about
            // hours.
            Assert.DoesNotContain("EndTurnButton", Session.Section(screen, "StatusBar"));

            screen = s.Run("click Continue", "screen");
            Assert.Contains("Text: Click the stamping press", Session.Section(screen, "TutorialPanel"));
            // A step with no Continue button waits for the player to do something instead.
            Assert.DoesNotContain("Continue", Session.Section(screen, "TutorialPanel"));

            // the step waits for hours spent: the press's popup shows, the panel's frame doesn't
            screen = s.Run("click (HoverButton)", "screen");
            Assert.Contains("Frame: Stamping Press", Session.Section(screen, "ActionPopup"));
            Assert.DoesNotContain("Text:", Session.Section(screen, "TutorialPanel"));

            // Spending hours on the Inspect moves the tutorial on and brings End Turn back.
            screen = s.Run("click InspectButton", "screen");
            Assert.Contains("Text: Each action costs hours", Session.Section(screen, "TutorialPanel"));
            Assert.Contains("EndTurnButton: End Week 1", Session.Section(screen, "StatusBar"));

            // the player may pan during this step, and zooming in refreshes it
            screen = s.Run("click Continue", "click CloseButton", "click CancelButton", "screen");
            Assert.Contains("Text: Drag the view", Session.Section(screen, "TutorialPanel"));
            // The drag output shows panning still works while this step is up.
            Assert.Contains("camera pan: -3.35, 4.2", s.Run("drag 3 0"));
            // The panel's "(Button)" is the step's zoom widget: after clicking it ZoomOutButton
            // appears, and the step's text is still shown.
            screen = s.Run("click (Button)", "screen");
            Assert.Contains("ZoomOutButton: -", screen);
            Assert.Contains("Text: Drag the view", Session.Section(screen, "TutorialPanel"));

            // the log opens before the step, sorting it by severity goes on, and it closes after
            screen = s.Run("click Continue", "screen");
            Assert.Contains("Text: The hazards you find", Session.Section(screen, "TutorialPanel"));
            // The hazard log is opened for this step before the player does anything.
            Assert.Contains("LogToggle: Hazard Log [x]", screen);
            screen = s.Run("click (Button)", "screen");
            // The step's (Button) sorts by severity; after it the arrow shows and the log is
            // closed, with the panel text hidden until the next trigger.
            Assert.Contains("SeveritySortArrow [ ]", screen);
            Assert.Contains("LogToggle: Hazard Log [ ]", screen);
            Assert.DoesNotContain("Text:", Session.Section(screen, "TutorialPanel"));

            // a step waits for the mitigation popup to close
            s.Run("click LogToggle", "click EntrySelector[0]", "click MitigationOption[0]");
            Assert.DoesNotContain("Text:", Session.Section(s.Screen(), "TutorialPanel"));
            Assert.Contains("Text: Well done", Session.Section(s.Run("click CloseButton", "screen"), "TutorialPanel"));

            // a step goes on when a popup's OK is clicked
            screen = s.Run("click Continue", "pick stamping\\press", "click InspectButton", "screen");
            Assert.Contains("Title: Nothing New Found", screen);
            Assert.Contains("Text: Keep looking", Session.Section(screen, "TutorialPanel"));
            // Clicking that popup's OK is what moves this step on, so the text disappears.
            Assert.DoesNotContain("Text:", Session.Section(s.Run("click OKButton", "screen"), "TutorialPanel"));

            // the last waits for nine hazards found (over the weeks: here with the hours for it at once),
            // and the discovery popup closing
            s.Game.Player.Energy = 40;
            // Cancel the press popup, then reach the OSHA data through the log's CollectInfo
            // toggle before closing it.
            s.Run("click CancelButton", "click LogToggle", "click CollectInfoToggle", "click OSHADataToggle", "click CloseButton");
            // Each reference category opens two items, closing each item and then the popup that
            // follows it.
            foreach (var item in new[] { "ReportsToggle", "MSDSToggle", "ManualsToggle", "IncidentsToggle" })
            {
                s.Run("click " + item);
                for (var i = 0; i < 2; i++)
                {
                    s.Run("click ReferenceItem[" + i + "]", "click CloseButton", "click OKButton");
                }
            }
            s.Run("click InvolveEmployeesToggle", "pick shipping\\packer", "click TalkButton");
            // With the talk's discovery popup still open, the last step stays hidden even though
            // enough hazards are found.
            Assert.DoesNotContain("Text: You have found most", s.Screen());
            s.Run("click CloseButton");
            // At least nine, not exactly nine, since the actions above may reveal more.
            Assert.True(s.Game.Hazards.Count(h => h.Revealed) >= 9);
            var last = Session.Section(s.Screen(), "TutorialPanel");
            Assert.Contains("Text: You have found most", last);
            Assert.Contains("Continue: Begin Playing", last);

            // "Begin Playing" closes the panel and leaves the static Tutorial.Active false.
            Assert.DoesNotContain("[TutorialPanel]", s.Run("click Continue", "screen"));
            Assert.False(Tutorial.Active);
        }

        [Fact]
        public void HelpMenuOffersHelpTipsToolsManualAndQuit()
        {
            // The help menu hangs off the status bar, so each click goes through the
            // StatusBar/HelpButton path.
            var s = new Session("DangerZone").SkipIntro();
            var menu = Session.Section(s.Run("click StatusBar/HelpButton", "screen"), "StatusBar");
            Assert.Contains("BasicHelpButton: Basic Help", menu);
            Assert.Contains("QuitButton: Quit to Main Menu", menu);

            // Each help page is closed with its OK before the menu is opened again for the next
            // item.
            Assert.Contains("Body: Click an area", Session.Section(s.Run("click BasicHelpButton", "screen"), "BasicHelp"));
            s.Run("click OK", "click StatusBar/HelpButton");
            Assert.Contains("Body: Talk to the workers", Session.Section(s.Run("click TipsHelpButton", "screen"), "Tips"));
            s.Run("click OK", "click StatusBar/HelpButton");
            // The tools page reuses the Intro2 panel with an OK button instead of the two tutorial
            // buttons.
            var tools = Session.Section(s.Run("click ToolsHelpButton", "screen"), "Intro2");
            Assert.Contains("Frame: Your Safety Tools", tools);
            Assert.Contains("OKButton: OK", tools);
            Assert.DoesNotContain("StartTutorial", tools);
            s.Run("click OKButton", "click StatusBar/HelpButton");
            // The web help is printed as an open command on a file: URL; the second run checks
            // that it points at manual.html.
            Assert.Contains("open: file:", s.Run("click WebHelpButton"));
            Assert.Contains("manual.html", s.Run("click StatusBar/HelpButton", "click WebHelpButton"));

            // Quit asks first through the generic popup instead of leaving the level at once.
            var ask = Session.Section(s.Run("click StatusBar/HelpButton", "click QuitButton", "screen"), "GenericPopup");
            Assert.Contains("Title: Quit Game", ask);
            // the click on Cancel, outside the help menu, closes it
            Assert.DoesNotContain("QuitButton", s.Run("click CancelButton", "screen"));
            // Cancel leaves the level loaded; only OK on the same question loads the main menu.
            Assert.Equal("DangerZone", Application.loadedLevelName);
            s.Run("click StatusBar/HelpButton", "click QuitButton", "click OKButton");
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void CameraDragsKeysZoomsAndPansToAPoint()
        {
            var s = new Session("DangerZone").SkipIntro();
            // The camera component is read directly, so zoom can be checked as an exact field of
            // view.
            var camera = Session.Object("Main Camera").GetComponent<Camera>();
            // Drag and key commands each print the resulting pan, which is what these asserts
            // match.
            Assert.Contains("camera pan: 0, -3", s.Run("drag 0 -4"));
            Assert.Contains("camera pan: 5, -3", s.Run("keys -1 0"));

            // The zoom change is read two frames after the click, and only the zoom button not at
            // its limit stays on screen.
            var zoomIn = s.Run("click ZoomInButton", "frames 2", "screen");
            Assert.Equal(27.7f, camera.fov);
            Assert.Contains("ZoomOutButton: -", zoomIn);
            Assert.DoesNotContain("ZoomInButton", zoomIn);
            Assert.Contains("ZoomInButton: +", s.Run("click ZoomOutButton", "frames 2", "screen"));
            Assert.Equal(45f, camera.fov);

            // the tutorial's step on the press pans the camera to the stamping area; keys wait for the tutorial
            s = new Session("DangerZone");
            // Three OKs pass the intro pages, and StartTutorial opens the first step.
            s.Run("click OKButton", "click OKButton", "click OKButton", "click StartTutorial");
            // While the tutorial's welcome step is up, a key press leaves the pan at 0, 0.
            Assert.Contains("camera pan: 0, 0", s.Run("keys 1 0"));
            // Continue shows the press step, which pans to the same point the worker tests expect
            // for the stamping area; "keys 0 0" only prints the pan.
            Assert.Contains("camera pan: -5.6, 4.2", s.Run("click Continue", "keys 0 0"));
        }

        [Fact]
        public void DevButtonInTheEditorPlaysWholeGamesAndLogsThem()
        {
            // Outside the editor the dev button is absent.
            Assert.DoesNotContain("DevButton", new Session("DangerZone").SkipIntro().Screen());

            var s = Calm(editor: true);
            Assert.Contains("DevButton: Simulate Games", s.Screen());
            // Forty frames are enough here for three simulated games, each logged with its turn
            // count and cash.
            var log = s.Run("click DevButton", "frames 40");
            for (int n = 1; n <= 3; n++)
            {
                // Each of games 1 to 3 is expected to last 6 turns.
                Assert.Contains("log: Simulation game " + n + ": 6 turns, cash ", log);
            }

            // below zero, controls that cost nothing are still applied
            s.Game.Config.StartingCash = -5000;
            s.Game.Config.MinimumCash = -10000;
            log = s.Run("click DevButton", "frames 40");
            // Game 3 is expected to end with negative cash.
            Assert.Contains("log: Simulation game 3: 6 turns, cash -", log);
            // The log must never show a game with zero hazards fixed, so the no-cost controls were
            // applied despite the debt.
            Assert.DoesNotContain(", 0 hazards fixed", log);
        }

        [Fact]
        public void EnableDebugShowsTheDebugButtons()
        {
            var s = new Session("DangerZone").SkipIntro();
            Assert.DoesNotContain("PreviewMinigame", s.Screen());
            // A send to an object that doesn't exist prints an error line instead of throwing.
            Assert.Contains("no object named Nowhere", s.Run("send Nowhere EnableDebug"));
            // Sending EnableDebug to the Game object adds the debug buttons to the status bar.
            var screen = Session.Section(s.Run("send Game EnableDebug", "screen"), "StatusBar");
            Assert.Contains("SDSMinigame1: SDS Minigame", screen);
            Assert.Contains("PreviewMinigame: Minigame 1", screen);
            Assert.Contains("PreviewMinigame2: Minigame 2", screen);
        }

        [Fact]
        public void GameIsOverAtMaxTurnsBelowTheCashFloorOrAtTheCashGoal()
        {
            var s = Calm();
            var game = s.Game;
            var config = game.Config;
            Assert.False(game.Over);

            // The floor itself is allowed: cash equal to MinimumCash is not over, one below it is.
            game.Player.Cash = config.MinimumCash;
            Assert.False(game.Over);
            game.Player.Cash = config.MinimumCash - 1;
            Assert.True(game.Over);
            // The goal is inclusive the other way: one below CashGoal goes on, reaching it ends
            // the game.
            game.Player.Cash = config.CashGoal - 1;
            Assert.False(game.Over);
            game.Player.Cash = config.CashGoal;
            Assert.True(game.Over);

            // Cash goes back between floor and goal so that only the turn limit decides the next
            // two asserts.
            game.Player.Cash = 1000;
            // At turn 1 a MaxTurns of 1 already ends the game.
            config.MaxTurns = 1;
            Assert.True(game.Over);
            // With MaxTurns 0 the game at turn 1 is not over.
            config.MaxTurns = 0;
            Assert.False(game.Over);

            // ending a week below the plant's floor ends the game at once, and the text holds for that end
            config.MaxTurns = 6;
            // After the week the cash is -1100, so the week's end added 600. Week 1 of 6 is far
            // from the limit, so the game over here can come only from cash: -1100 is below the
            // default MinimumCash.
            game.Player.Cash = -1700;
            s.Run("click EndTurnButton");
            Assert.Equal(-1100, game.Player.Cash);
            var over = Session.Section(s.Screen(), "GenericPopup");
            Assert.Contains("Title: Game Over", over);
            Assert.Contains("Message: The game is over: it lasts 6 Weeks, and ends sooner if your cash falls too low", over);
        }

        [Fact]
        public void CameraPanStaysInsideItsConvexBounds()
        {
            var s = new Session("DangerZone").SkipIntro();
            // The controller is fetched so the test can swap its Bounds and read CurrentPan
            // directly.
            var control = Session.Find<CameraControl>();
            // A large drag is clamped by the default bounds, here to 16, 16.
            Assert.Contains("camera pan: 16, 16", s.Run("drag 100 100"));

            var triangle = new ConvexHull2d();
            triangle.Vertices.AddRange(new[] { new Vector2(0, 0), new Vector2(10, 0), new Vector2(0, 10) });
            // A triangle with corners (0,0), (10,0) and (0,10) replaces the bounds.
            control.Bounds = triangle;
            // The pan left at (16,16) is pulled back onto the long edge x + y = 10, and its
            // nearest point there is (5,5).
            Assert.Contains("camera pan: 5, 5", s.Run("drag 0 0"));
            // A key move keeps the pan inside the triangle while x grows past 5, so it moves along
            // the edge instead of stopping.
            s.Run("keys -1 0");
            Assert.True(triangle.Contains(control.CurrentPan));
            Assert.True(control.CurrentPan.x > 5);

            // With ConstrainCamera off the bounds are ignored, and a large drag leaves the
            // triangle.
            control.ConstrainCamera = false;
            s.Run("drag 40 0");
            Assert.False(triangle.Contains(control.CurrentPan));
        }

        [Fact]
        public void SimulationRaisesNoEventsAndEndsOutOfSimulationMode()
        {
            var s = Calm(editor: true);
            var game = s.Game;
            int raised = 0;
            // Only events fired while Game.SimulationMode is on are counted, so events from the
            // player's own game don't spoil the zero.
            Action count = () => { if (Game.SimulationMode) raised++; };
            game.TurnStarted += count;
            game.EnergyUpgraded += count;
            game.InvolvementBonusActivated += count;
            game.InvolvementBonusDeactivated += count;
            // Events with arguments get lambdas that drop the arguments and call the same counter.
            game.ManagementFailureActivated += (l, a) => count();
            game.ManagementFailureDeactivated += count;
            game.HazardRevealed += h => count();
            game.HazardMitigated += h => count();
            game.IncidentReported += i => count();
            game.HazardReportedByEmployee += (e, h) => count();
            // A probability of 0.5 makes incidents likely in the simulated weeks, so their events
            // would be counted if any were raised.
            foreach (var h in game.Hazards)
            {
                h.Probability = 0.5f;
            }

            // One frame after the click, simulation mode is already on.
            s.Run("click DevButton", "frames 1");
            Assert.True(Game.SimulationMode);
            // Forty more frames let all three games finish; the returned text holds the log lines
            // and then the screen.
            var log = s.Run("frames 40", "screen");
            Assert.Contains("log: Simulation game 3", log);
            Assert.Equal(0, raised);
            Assert.False(Game.SimulationMode);

            // a fresh game for the player, and no popups from the simulated ones
            Assert.Equal(1, game.Turn);
            // The player's game is reset: week 1, starting cash and no hazard revealed.
            Assert.Equal(game.Config.StartingCash, game.Player.Cash);
            Assert.All(game.Hazards, h => Assert.False(h.Revealed));
            Assert.Contains("TurnCounter: Week 1", log);
            // No popup for an incident, turn report or game over from the simulated games is left
            // on screen.
            Assert.DoesNotContain("[GenericPopup]", log);
            Assert.DoesNotContain("[IncidentReport]", log);
            Assert.DoesNotContain("[TurnReport]", log);
        }

        [Fact]
        public void TutorialSkipRestoresWidgetsAndAStepWaitsForNineHazards()
        {
            var s = new Session("DangerZone");
            s.Run("click OKButton", "click OKButton", "click OKButton", "click StartTutorial");
            // While the tutorial runs, each action reveals at most 2 hazards; after the skip the
            // cap is back at 3.
            Assert.Equal(2, s.Game.Config.MaxHazardRevealPerAction);
            var screen = s.Run("click Skip", "screen");
            Assert.DoesNotContain("[TutorialPanel]", screen);
            // The skip also returns the End Turn button that the tutorial hid.
            Assert.Contains("EndTurnButton: End Week 1", screen);
            Assert.Equal(3, s.Game.Config.MaxHazardRevealPerAction);
            Assert.False(Tutorial.Active);

            // a delayed step shows once its delay has passed
            var panel = Session.Find<TutorialPanel>();
            // A step shown directly through the panel still honours its delay.
            panel.Show(Session.Object("Step 2 Press").GetComponent<TutorialStep>());
            Assert.DoesNotContain("Text: Click the stamping press", s.Run("frames 6", "screen"));
            // Hidden after 6 frames but shown after 9, so this delay ends somewhere from frame 7
            // to 9.
            Assert.Contains("Text: Click the stamping press", s.Run("frames 3", "screen"));

            // a step that waits for hours spent shows once, however often the hours change after
            var zoomIn = Session.Object("Step 4 Look").GetComponent<TutorialStep>().RefreshWidgets;
            var spend = Session.Object("Step 3 Hours").GetComponent<TutorialStep>();
            spend.RefreshWidgets = zoomIn;
            panel.Show(spend);
            // Two changes to the hours would each trigger the step; the single button shows it
            // appeared only once.
            s.Game.Player.Energy = 70;
            s.Game.Player.Energy = 60;
            Assert.Single(Regex.Matches(Session.Section(s.Run("frames 1", "screen"), "TutorialPanel"), @"\(Button\)"));

            // a step that waits for nine revealed hazards shows once the discovery popup closes
            var game = s.Game;
            var found = Session.Object("Step 8 Found").GetComponent<TutorialStep>();
            found.RefreshWidgets = zoomIn;
            panel.Show(found);
            // One Machine hazard is held back, so revealing the rest gives eight and the press
            // Inspect supplies the ninth.
            var unguarded = game.Hazards.First(h => h.Type == Hazard.HazardType.Machine);
            foreach (var h in game.Hazards.Where(h => h != unguarded))
            {
                game.RevealHazard(h);
            }
            // Hazards revealed through RevealHazard alone don't show the step.
            Assert.DoesNotContain("Text: You have found most", s.Screen());
            s.Run("pick stamping\\press", "click InspectButton");
            Assert.Equal(9, game.Hazards.Count(h => h.Revealed));
            // Nine are found, but the step still waits for the discovery popup to close.
            Assert.DoesNotContain("Text: You have found most", s.Screen());
            Assert.Contains("Text: You have found most", s.Run("click CloseButton", "screen"));

            // shown, it stays shown once: a hazard found again after its fix expired doesn't show it twice
            unguarded.Revealed = false;
            s.Run("pick stamping\\press", "click InspectButton", "click CloseButton");
            Assert.True(unguarded.Revealed);
            // The second reveal doesn't add the step's widgets again: there is still one button.
            Assert.Single(Regex.Matches(Session.Section(s.Screen(), "TutorialPanel"), @"\(Button\)"));

            // a step that goes on at a popup's OK, moved with the camera and then skipped, goes on no more
            var keepLooking = Session.Object("Step 7 Keep Looking").GetComponent<TutorialStep>();
            // HasSkip and AllowMovement are turned on so this step can be dragged during and then
            // skipped.
            keepLooking.HasSkip = true;
            keepLooking.AllowMovement = true;
            panel.Show(keepLooking);
            s.Run("drag 3 0", "click Skip");
            // The skip releases the camera's forced control that the step took.
            Assert.False(Session.Find<CameraControl>().ForceActive);
            // With no hours left, the Inspect ends in a popup whose OK would have moved the step
            // on.
            game.Player.Energy = 0;
            screen = s.Run("pick stamping\\press", "click InspectButton", "click OKButton", "screen");
            // The skipped step stays gone, and the reveal cap is the normal 3.
            Assert.DoesNotContain("[TutorialPanel]", screen);
            Assert.Equal(3, game.Config.MaxHazardRevealPerAction);
        }
    }
}
