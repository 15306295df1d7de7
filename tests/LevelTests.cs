/*
 * These tests drive the worker scene, the inspection minigame scene, the main menu and the shared
 * UI helpers through the same scripted Session. Small helpers run one Inspect in the worker's
 * area, find a checklist row's index in the screen text, and list the minigame's Condition
 * objects. Two tests first clear a private static flag through reflection, so a screen meant to
 * show once per run appears whatever order the tests run in. The minigame tests call
 * Minigame.Start again after changing its fields, so the conditions are chosen afresh each time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Crucible.UI;
using Crucible.UI.Widgets;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The worker's plant, the inspection minigame, the main menu and the UI helpers any scene calls.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// These are the worker's possible areas; exactly one of them is PlayAsWorkerArea, and the
        /// others can't be picked.
        /// </summary>
        static readonly string[] Areas = { "receiving", "stamping", "shipping" };

        /// <summary>
        /// These are the two checklist texts of the conditions the minigame always turns on.
        /// </summary>
        const string Goggles = "Operator not wearing safety goggles";
        const string Respirator = "No respirator while grinding";

        // One Inspect of the worker's area (2 hours), closing whichever popup it gives.
        static string InspectArea(Session s)
        {
            // Run's returned text gathers every command's output, so this string holds the screen
            // after the Inspect as well as the one after the closes, and a "Game Over" in either
            // is seen.
            return s.Run("pick " + s.Game.PlayAsWorkerArea, "click InspectButton", "screen",
                "click HazardDiscovery/CloseButton", "click GenericPopup/OKButton", "screen");
        }

        static int ChecklistIndex(string screen, string text)
        {
            // \d takes a single digit, which covers the ten rows 0 to 9. The text must be followed
            // by a space, as before the " [x]" mark.
            var m = Regex.Match(screen, @"ChecklistItem\[(\d)\]: " + Regex.Escape(text) + " ");
            // -1 means the text isn't on the checklist; callers either assert on that or use the
            // index in a click command.
            return m.Success ? int.Parse(m.Groups[1].Value) : -1;
        }

        static Condition[] Conditions()
        {
            // Every Condition found under the "Conditions" object, inactive ones included, as the
            // activity checks need.
            return Session.Object("Conditions").GetComponentsInChildren<Condition>();
        }

        static void ResetStatic<T>(string field)
        {
            // The field must be a private static bool on T; GetField returns null otherwise, and
            // SetValue then throws.
            typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        [Fact]
        public void WorkerPlaysOneAreaUntilTheHoursRunOut()
        {
            var s = new Session("DangerZone_Worker");
            var area = s.Game.PlayAsWorkerArea;
            // The worker's area is read from the game, not fixed, so each check below follows
            // whichever area it is.
            Assert.Contains(area, Areas);
            foreach (var other in Areas.Where(a => a != area))
            {
                Assert.Contains(other + " can't be picked", s.Run("pick " + other));
            }
            // The pan that each area's camera goes to, used once the intro has closed.
            var pans = new Dictionary<string, string>
            {
                { "receiving", "-0.1, -13.2" }, { "stamping", "-5.6, 4.2" }, { "shipping", "9.7, -2.9" },
            };
            // Three OKs close the worker's intro; "drag 0 0" moves nothing and only prints where
            // the camera was put.
            s.Run("click OKButton", "click OKButton", "click OKButton");
            Assert.Contains("camera pan: " + pans[area], s.Run("drag 0 0"));

            var screen = s.Screen();
            Assert.Contains("HoursRemaining: 10", screen);
            Assert.Contains("HazardsFound: 0", screen);
            // The worker sees only hours and hazards found, with none of the manager's controls.
            Assert.DoesNotContain("EndTurnButton", screen);
            Assert.DoesNotContain("EarnMoneyButton", screen);
            Assert.DoesNotContain("SafetyScoreCaption", screen);

            screen = s.Run("pick " + area, "screen");
            Assert.Contains("InspectCaption: Inspect (2 hours)", screen);
            Assert.DoesNotContain("Hazards In Hazard Log", screen);
            s.Run("click CancelButton");

            // Four Inspects at 2 hours each leave 2 of the 10 hours, so none of them ends the
            // game.
            for (int i = 0; i < 4; i++)
            {
                Assert.DoesNotContain("Game Over", InspectArea(s));
            }
            // The fifth Inspect uses the last 2 hours, bringing the count to 0 and the game to its
            // end.
            screen = InspectArea(s);
            Assert.Contains("HoursRemaining: 0", screen);
            Assert.Contains("Message: You have used all 10 of your hours.", screen);

            screen = s.Run("click OKButton", "screen");
            Assert.Contains("[GameResultsWorker]", screen);
            Assert.Contains("HazardCount: 1", screen);
            Assert.Contains("Label[1]: # of Observe & Inspect Actions", screen);
            // The five Inspects are counted as Observe & Inspect actions.
            Assert.Contains("Count[1]: 5", screen);
            Assert.Contains("FeedbackText: You can do better.", screen);
        }

        [Fact]
        public void WorkerGameEndsWhenTheHoursAreSpentAndTheLastPopupCloses()
        {
            var s = new Session("DangerZone_Worker");
            s.Run("click OKButton", "click OKButton", "click OKButton");
            var area = s.Game.PlayAsWorkerArea;

            // hours left: closing the discovery brings the action popup back
            var screen = s.Run("pick " + area, "click InspectButton", "click CloseButton", "screen");
            Assert.Contains("[ActionPopup]", screen);
            Assert.DoesNotContain("Game Over", screen);

            // the last hours reveal a hazard: the game ends only once the discovery closes
            s.Game.Player.Energy = 2;
            // Unrevealing the area's hazards makes sure the last Inspect finds one and opens a
            // discovery.
            s.Game.Environment.GetComponentsInChildren<HazardSource>().First(h => h.name == area)
                .AvailableHazards.ForEach(e => e.Hazard.Revealed = false);
            screen = s.Run("click InspectButton", "screen");
            Assert.Contains("[HazardDiscovery]", screen);
            Assert.DoesNotContain("Game Over", screen);
            screen = s.Run("click CloseButton", "screen");
            // The game over waits for the discovery to close and replaces the action popup that
            // would otherwise return.
            Assert.Contains("Title: Game Over", screen);
            Assert.DoesNotContain("[ActionPopup]", screen);

            // the manager's game goes on with no hours left
            var m = new Session("DangerZone").SkipIntro();
            // The same 2 hours in the manager's game leave the action popup up after the discovery
            // closes.
            m.Game.Player.Energy = 2;
            screen = m.Run("pick stamping", "click InspectButton", "click CloseButton", "screen");
            Assert.Contains("[ActionPopup]", screen);
            Assert.DoesNotContain("Game Over", screen);
        }

        [Fact]
        public void InspectObserveTalkThenReviewTheChecklist()
        {
            // The minigame's tutorial flag is cleared so its tutorial shows in this session.
            ResetStatic<Minigame>("tutorialShown");
            var s = new Session("Inspection");
            var screen = s.Screen();
            Assert.Contains("Title: Inspection: Bench Grinder", screen);
            // Ten checklist rows, two of which are always the goggles and respirator texts.
            Assert.Equal(10, Regex.Matches(screen, @"ChecklistItem\[\d\]: ").Count);
            Assert.True(ChecklistIndex(screen, Goggles) >= 0 && ChecklistIndex(screen, Respirator) >= 0);

            // the chosen conditions show in the model
            var conditions = Conditions();
            // Three conditions are chosen, and each one's first child is active exactly when the
            // condition is.
            Assert.Equal(3, conditions.Count(c => c.Active));
            Assert.All(conditions, c => Assert.Equal(c.Active, c.transform.GetChild(0).gameObject.activeSelf));
            // The frayed-cord condition also drives a separate model object, which must match it.
            Assert.Equal(conditions.First(c => c.name == "Frayed Cord").Active, Session.Object("Frayed Cord Model").activeSelf);
            Assert.Contains("Skip: Skip Tutorial", s.Run("click OKButton", "screen"));
            s.Run("click Skip");

            // The camera is read after the tutorial is skipped, so the observe mode's move is
            // measured.
            var camera = Session.Find<Minigame>().Camera.transform;
            // A hundred frames let the observe animations play and the camera reach its place.
            var printed = s.Run("click ObserveToggle", "frames 100");
            Assert.Contains("animation: pick up part", printed);
            Assert.Contains("animation: grind part", printed);
            Assert.Equal(new Vector3(-1, 1.4f, 0), camera.position);
            Assert.Contains("HelpText: Watch the operator at work.", s.Screen());

            // Each TalkButton click adds the next line, so two clicks give both the goggles and
            // the dust replies.
            screen = s.Run("click TalkToggle", "screen", "click TalkButton", "screen", "click TalkButton", "screen");
            Assert.Contains("TalkPopup: Talk with the Operator", screen);
            Assert.Contains("TalkText: I took my goggles off.", screen);
            Assert.Contains("TalkText: The dust makes me cough", screen);
            Assert.Equal("UI/Textures/Screens/Screen_Talk_Plain",
                Session.Find<Minigame>().GetComponent<UserInterface>().GetWidget<Image>("TalkImage").Texture.name);
            s.Run("click TalkOkButton", "click InspectToggle");
            Assert.Contains("HelpText: Drag to turn around the machine", s.Screen());

            // Only the goggles row is ticked, so the review has one correct pick and one missed
            // hazard.
            s.Run("click ChecklistItem[" + ChecklistIndex(s.Screen(), Goggles) + "]");
            screen = s.Run("click FinishButton", "screen");
            Assert.Contains("Message: Are you done? Your checklist will be reviewed.", screen);
            // Cancel on the "Are you done?" question keeps the player on the checklist.
            Assert.DoesNotContain("Checklist Review", s.Run("click CancelButton", "screen"));
            // OK starts the review, which is read after 20 frames.
            screen = s.Run("click FinishButton", "click OKButton", "frames 20", "screen");
            Assert.Contains("Checklist: Checklist Review", screen);
            Assert.Contains("FinishButton: Back to Main Menu", screen);

            // In the review the finish button returns to the main menu.
            s.Run("click FinishButton");
            Assert.Equal("MainMenu", Application.loadedLevelName);
        }

        [Fact]
        public void MinigameChoosesAlwaysActivateFirstUpToMaxHazardsAndOneSequenceAtMost()
        {
            var s = new Session("Inspection");
            var minigame = Session.Find<Minigame>();
            var byName = Conditions().ToDictionary(c => c.name);

            // the two AlwaysActivate conditions and one more
            Assert.True(byName["Missing Goggles"].Active && byName["No Respirator"].Active);
            Assert.Equal(3, Conditions().Count(c => c.Active));

            // fewer hazards than AlwaysActivate conditions: the first of them only
            minigame.MaxHazards = 1;
            // Start is called again to choose the conditions anew with the smaller limit.
            minigame.Start();
            Assert.Equal(new[] { "Missing Goggles" }, Conditions().Where(c => c.Active).Select(c => c.name));
            // The checklist still lists ten rows when fewer conditions are active.
            Assert.Equal(10, Regex.Matches(s.Screen(), @"ChecklistItem\[\d\]: ").Count);

            // three conditions that change the model's state, all wanted: one of them stays
            foreach (var name in new[] { "Missing Guard", "Blocked Exit" })
            {
                // Two more conditions get a SequenceState on the Oil Spill's target, so three
                // conditions now compete for the same model state.
                var state = byName[name].gameObject.AddComponent<SequenceState>();
                state.Target = byName["Oil Spill"].GetComponent<SequenceState>().Target;
                state.Clip = new AnimationClip(name, 1);
            }
            minigame.MaxHazards = 6;
            // Even with room for six, the test expects four active, with only one of them holding
            // a SequenceState.
            minigame.Start();
            var active = Conditions().Where(c => c.Active).ToList();
            Assert.Equal(1, active.Count(c => c.GetComponent<SequenceState>() != null));
            Assert.Equal(4, active.Count);
            Assert.Equal(10, Regex.Matches(s.Screen(), @"ChecklistItem\[\d\]: ").Count);
        }

        [Fact]
        public void ReviewMarksPicksAndMissedHazardsAndExplainsThem()
        {
            var s = new Session("Inspection");
            s.Run("click OKButton", "click Skip");
            var screen = s.Screen();
            // Only the filler texts that appear on this run's checklist are kept; the test uses
            // the first two.
            var filler = new[] { "The grinder is painted the wrong colour", "The bench is too tidy",
                "The operator is left-handed", "The wall clock is slow", "The radio is off" }
                .Where(f => screen.Contains(f)).ToArray();
            int goggles = ChecklistIndex(screen, Goggles), respirator = ChecklistIndex(screen, Respirator);
            int picked = ChecklistIndex(screen, filler[0]), left = ChecklistIndex(screen, filler[1]);
            // Tick goggles, a real hazard, and one filler row that is not; respirator and the
            // second filler stay unticked.
            s.Run("click ChecklistItem[" + goggles + "]", "click ChecklistItem[" + picked + "]");
            screen = s.Run("click FinishButton", "click OKButton", "frames 20", "screen");

            // Green marks a correct pick; red marks both a wrong pick and a missed real hazard.
            Assert.Contains("ErrorHighlight[" + goggles + "] (green)", screen);
            Assert.Contains("ErrorHighlight[" + picked + "] (red)", screen);
            Assert.Contains("ErrorHighlight[" + respirator + "] (red)", screen);
            // An unticked non-hazard gets neither a highlight nor a Why button.
            Assert.DoesNotContain("ErrorHighlight[" + left + "]", screen);
            Assert.DoesNotContain("WhyButton[" + left + "]", screen);

            screen = s.Run("click WhyButton[" + goggles + "]", "screen");
            Assert.Contains("CorrectnessText: Correct: you found this hazard.", screen);
            Assert.Contains("ReasonText: Grinding throws sparks", screen);
            // DoneButton closes one explanation before the next Why is opened.
            screen = s.Run("click DoneButton", "click WhyButton[" + respirator + "]", "screen");
            Assert.Contains("CorrectnessText: Missed: this was a real hazard.", screen);
            screen = s.Run("click DoneButton", "click WhyButton[" + picked + "]", "screen");
            // A wrong pick's explanation says it is not a hazard and has no hazard info section.
            Assert.Contains("Title: Not a Hazard", screen);
            Assert.DoesNotContain("HazardInfo", screen);

            // the review's checklist can no longer be changed
            screen = s.Run("click OKButton", "click ChecklistItem[" + picked + "]", "screen");
            Assert.Contains(filler[0] + " [x]", screen);
        }

        [Fact]
        public void MainMenuIntroDisclaimerOnceLoadingBarAndSecret()
        {
            // The disclaimer's shown-flag is static, so it is cleared to make the disclaimer
            // appear in this session.
            ResetStatic<Disclaimer>("_disclaimerShown");
            var s = new Session("MainMenu");
            var screen = s.Screen();
            Assert.Contains("[Disclaimer]", screen);
            Assert.Contains("Frame: Welcome", screen);
            Assert.DoesNotContain("[LoadingPopup]", screen);

            // OKButton closes the disclaimer; the intro's button is named plain "OK".
            Assert.DoesNotContain("[Disclaimer]", s.Run("click OKButton", "screen"));
            Assert.DoesNotContain("[MainMenuIntro]", s.Run("click OK", "screen"));

            var bar = Session.Object("Bar");
            Assert.Equal(new Vector3(0.975f, 16.66667f, 1), bar.transform.localScale);
            Assert.Equal(new Color(0, 1, 0, 1), bar.GetComponentInChildren<MeshRenderer>().material.color);

            // Picking the logo plays the secret animation.
            Assert.Contains("animation: supersecret", s.Run("pick Logo"));

            // On a reload the intro is back, but the disclaimer is not, since its static flag is
            // now set.
            screen = s.Run("load MainMenu", "screen");
            Assert.Contains("[MainMenuIntro]", screen);
            Assert.DoesNotContain("[Disclaimer]", screen);

            // a choice shows the loading popup, and its level loads before the next frame
            Session.Object("Play as Manager").SendMessage("OnMouseUpAsButton", SendMessageOptions.RequireReceiver);
            Assert.True(Session.Find<LoadingPopup>().GetComponent<UserInterface>().enabled);
            // One frame is enough for the chosen level to load.
            s.Run("frames 1");
            Assert.Equal("DangerZone", Application.loadedLevelName);
            // Each pick on the menu loads its own level: worker scene, then the minigame.
            s.Run("load MainMenu", "pick Play as Worker");
            Assert.Equal("DangerZone_Worker", Application.loadedLevelName);
            Assert.Contains("[Minigame]", s.Run("load MainMenu", "pick Inspection Minigame", "screen"));
        }

        [Fact]
        public void StateStackTransitionAndPopupQueue()
        {
            var s = new Session("DangerZone").SkipIntro();

            // Push saves what is visible, HideAll hides every UI, and Pop brings back the saved
            // state, so the action popup that was hidden before stays hidden.
            UIStateManager.Push();
            UIStateManager.HideAll();
            Assert.DoesNotContain("[StatusBar]", s.Screen());
            UIStateManager.Pop();
            var screen = s.Screen();
            Assert.Contains("[StatusBar]", screen);
            Assert.Contains("[HazardLogPanel]", screen);
            Assert.DoesNotContain("[ActionPopup]", screen);

            var help = Session.Find<StatusBar>().GetComponent<UserInterface>().GetWidget("HelpButton");
            // The help button is moved to a new rect by an effect drawn on its own layer.
            Effects.TransitionRect(help, new Rect(0, 0, 10, 10), 1);
            screen = s.Run("frames 5", "screen");
            // Five frames in, the button is drawn in the Effects layer; Replace drops carriage
            // returns so the "\n" in the expected text matches.
            Assert.Contains("[Effects] (layer 500)\n  HelpButton: ?", screen.Replace("\r", ""));
            // Twenty-five frames later nothing follows the Effects header; if the header were
            // missing, index 1 would throw.
            Assert.DoesNotContain("HelpButton", s.Run("frames 25", "screen").Split("[Effects]")[1]);

            int hooked = 0;
            bool okB = false;
            // GlobalOKHook is static, so the finally clears it and no later test sees the counter.
            GenericPopup.GlobalOKHook = () => hooked++;
            try
            {
                var popup = Session.Find<GenericPopup>();
                // A second Show while one popup is up is queued: the first shows alone and without
                // Cancel.
                popup.Show("First", "one");
                // This call passes an OK and a cancel action, and its popup is the one that shows
                // a Cancel button.
                popup.Show("Second", "two", () => okB = true, () => { });
                screen = s.Run("frames 1", "screen");
                Assert.Contains("Title: First", screen);
                Assert.DoesNotContain("Second", screen);
                Assert.DoesNotContain("CancelButton: Cancel", screen);

                // OK on the first popup runs the hook once and brings up the queued one.
                screen = s.Run("click OKButton", "screen");
                Assert.Contains("Title: Second", screen);
                Assert.Contains("CancelButton: Cancel", screen);
                Assert.Equal(1, hooked);

                // OK on the second closes the queue, runs its own OK action and then the hook a
                // second time.
                Assert.DoesNotContain("[GenericPopup]", s.Run("click OKButton", "screen"));
                Assert.True(okB);
                Assert.Equal(2, hooked);
            }
            finally
            {
                GenericPopup.GlobalOKHook = null;
            }
        }
    }
}
