/*
 * Drives the DangerZone level through a Session using scripted commands (hover, pick, click,
 * frames) and checks the screen text section by section. The tests cover hour costs, hazard
 * reveals, the hazard log's sorting and mitigation. The first three tests work only through the
 * UI. The last two call Game.TryPerformAction and TryMitigateHazard directly, after fixing Config
 * and Player values so that every spent hour and dollar can be traced. The helpers pull out the
 * log's rows, a scene object's HazardSource, and a game's first hazard of a given type.
 */
using System.Linq;
using Crucible.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Acting on workplace objects, collecting information, the hazard log; the rules of
    /// hazard reveals and of mitigation.
    /// </summary>
    public class ActionTests
    {
        // The hazard types of the log's rows, top to bottom.
        static string[] Rows(string screen)
        {
            // Keeps only the lines whose trimmed text starts with "EntryType[" and takes the text
            // after the first ": ". For example, "EntryType[0]: Noise" yields "Noise", so the
            // order returned is the log's display order.
            return Session.Section(screen, "HazardLogPanel").Split('\n')
                .Where(l => l.Trim().StartsWith("EntryType["))
                .Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToArray();
        }

        static HazardSource Source(string name)
        {
            // Returns the HazardSource component of the named scene object, which is what
            // Game.TryPerformAction takes as its target.
            return Session.Object(name).GetComponent<HazardSource>();
        }

        static Hazard HazardOf(Game game, Hazard.HazardType type)
        {
            // First throws when the game has no hazard of the type, so a missing hazard fails the
            // test at the lookup rather than at a later assertion.
            return game.Hazards.First(h => h.Type == type);
        }

        [Fact]
        public void PickingAnObjectOffersActionsThatSpendHoursAndRevealHazards()
        {
            var s = new Session("DangerZone").SkipIntro();
            var player = s.Game.Player;

            s.Run("hover stamping\\press");
            Assert.Contains("Title: Stamping Press", Session.Section(s.Screen(), "Tooltip"));

            s.Run("pick stamping\\press");
            var popup = Session.Section(s.Screen(), "ActionPopup");
            Assert.Contains("Frame: Stamping Press", popup);
            Assert.Contains("Line1L: Hazards In Hazard Log", popup);
            Assert.Contains("InspectCaption: Inspect (2 hours)", popup);
            Assert.Contains("ObserveCaption: Observe (2 hours)", popup);

            // Engagement is captured before the inspection so the test can check that it rises by
            // exactly Config.EngagementFromVisualInspection.
            var engagement = player.EmployeeEngagement;
            s.Run("click InspectButton");
            var screen = s.Screen();
            var found = Session.Section(screen, "HazardDiscovery");
            Assert.Contains("Frame: Inspect Equipment: Stamping Press", found);
            Assert.Contains("HazardType: Machine", found);
            // Eight hours are left after the two-hour inspection, which fits a phase that starts
            // with ten.
            Assert.Contains("EnergyLabel: 8", screen);
            Assert.Equal(engagement + s.Game.Config.EngagementFromVisualInspection, player.EmployeeEngagement);

            // A second inspection of the same press reveals nothing, because its hazard is already
            // on the log.
            s.Run("click CloseButton", "click InspectButton");
            Assert.Contains("Title: Nothing New Found", Session.Section(s.Screen(), "GenericPopup"));

            // One hour is less than Observe's two, so the action is refused and the hours are left
            // untouched.
            player.Energy = 1;
            s.Run("click OKButton", "click ObserveButton");
            Assert.Contains("Title: Not Enough Hours", Session.Section(s.Screen(), "GenericPopup"));
            Assert.Equal(1, player.Energy);

            // the action bar's toggles light up what they let the player act on
            s.Run("click OKButton", "click CancelButton", "click ObserveToggle", "click AreasToggle");
            Assert.True(Session.Object("receiving").GetComponent<Highlighter>().On);
            s.Run("click EquipmentToggle");
            Assert.True(Session.Object("stamping\\press").GetComponent<Highlighter>().On);
            // Picking another toggle switches off the previous toggle's highlights, so only one
            // kind of target is lit at a time.
            Assert.False(Session.Object("receiving").GetComponent<Highlighter>().On);
            s.Run("click InvolveEmployeesToggle");
            Assert.True(Session.Object("stamping\\press operator").GetComponent<Highlighter>().On);
            Assert.False(Session.Object("stamping\\press").GetComponent<Highlighter>().On);
        }

        [Fact]
        public void EachInformationSourceRevealsItsOwnHazards()
        {
            var s = new Session("DangerZone").SkipIntro();
            // A hundred hours keeps every read in both loops from being refused for lack of hours.
            s.Game.Player.Energy = 100;

            // the collect-info menu: an item, or a document of the item's list
            s.Run("click CollectInfoToggle");
            // Each row holds the toggle to click, the list item to click (null when the toggle
            // reads on its own), the expected Frame title, and the hazard type it reveals.
            var reads = new[]
            {
                new[] { "OSHADataToggle", null, "OSHA Data", "Noise" },
                new[] { "MSDSToggle", "ReferenceItem[0]", "Degreaser Solvent (SDS List)", "Chemical" },
                new[] { "ManualsToggle", "ReferenceItem[1]", "Conveyor Manual (Manuals)", "Electrical" },
                new[] { "ReportsToggle", "ReferenceItem[0]", "Injury and Illness Log (Reports)", "Fall" },
                new[] { "IncidentsToggle", "ReferenceItem[0]", "Near Miss at the Dock (Incident Reports)", "Struck By" },
            };
            foreach (var read in reads)
            {
                s.Run("click " + read[0]);
                if (read[1] != null)
                {
                    s.Run("click " + read[1]);
                }
                var found = Session.Section(s.Screen(), "HazardDiscovery");
                Assert.Contains("Frame: Collect Info: " + read[2], found);
                Assert.Contains("HazardType: " + read[3], found);
                s.Run("click CloseButton");
            }

            // the action popup's document buttons
            foreach (var h in s.Game.Hazards)
            {
                // The first loop has already revealed these types, so they are reset here to let
                // the document buttons reveal them again.
                h.Revealed = false;
            }
            s.Run("click CollectInfoToggle");
            // Each row holds the object to pick, its popup button, the expected title, and the one
            // hazard type that document reveals.
            var buttons = new[]
            {
                new[] { "stamping\\degreaser", "SDSButton", "Degreaser Solvent (SDS List)", "Chemical" },
                new[] { "stamping\\press", "ManualButton", "Stamping Press Manual (Manuals)", "Machine" },
                new[] { "shipping\\office", "RecordsButton", "Company Records", "Fall" },
                new[] { "shipping\\office", "DataButton", "OSHA Data", "Noise" },
            };
            foreach (var button in buttons)
            {
                s.Run("pick " + button[0], "click " + button[1]);
                var found = Session.Section(s.Screen(), "HazardDiscovery");
                Assert.Contains("Frame: Collect Info: " + button[2], found);
                Assert.Contains("HazardType: " + button[3], found);
                // Exactly one HazardType line means each document reveals only its own hazard.
                Assert.Single(found.Split('\n'), l => l.Contains("HazardType:"));
                s.Run("click CloseButton", "click CancelButton");
            }
        }

        [Fact]
        public void HazardLogSortsListsControlsAndAppliesThem()
        {
            var s = new Session("DangerZone").SkipIntro();
            // The Frame's LocalRect.y shows where the sliding log panel sits: -552 when it is
            // open, -40 when it is closed.
            var frame = Session.Object("HazardLogPanel").GetComponent<UserInterface>().GetWidget("Frame");
            // Talking to the operator and inspecting receiving gives the log three rows to sort:
            // Noise, Machine and Fall.
            s.Run("pick stamping\\press operator", "click TalkButton", "click CloseButton", "click CancelButton",
                "pick receiving", "click InspectButton", "click CloseButton", "click CancelButton");

            // With the fixed Time.deltaTime of 0.05, ten frames give the panel 0.5 seconds of game
            // time to finish sliding.
            s.Run("click LogToggle", "frames 10");
            Assert.Equal(-552f, frame.LocalRect.y);

            // Clicking the same heading a second time reverses the order, so Noise, Machine, Fall
            // becomes Fall, Machine, Noise.
            s.Run("click TypeHeading");
            Assert.Equal(new[] { "Noise", "Machine", "Fall" }, Rows(s.Screen()));
            s.Run("click TypeHeading");
            Assert.Equal(new[] { "Fall", "Machine", "Noise" }, Rows(s.Screen()));
            s.Run("click LocationHeading");
            Assert.Equal("Fall", Rows(s.Screen()).Last());
            s.Run("click SeverityHeading");
            Assert.Equal("Machine", Rows(s.Screen()).First());
            s.Run("click SeverityHeading");
            Assert.Equal("Machine", Rows(s.Screen()).Last());
            s.Run("click ExposureHeading");
            Assert.Equal("Machine", Rows(s.Screen()).Last());

            // The Noise row is found by name because the current sort decides which EntrySelector
            // index holds it.
            var noiseRow = System.Array.IndexOf(Rows(s.Screen()), "Noise");
            s.Run("click EntrySelector[" + noiseRow + "]");
            var log = Session.Section(s.Screen(), "HazardLogPanel");
            Assert.Contains("MitigationType[0]: PPE", log);
            Assert.Contains("MitigationCashCost[0]: $50", log);
            Assert.Contains("MitigationAPCost[0]: 1 Hour", log);
            Assert.Contains("MitigationType[1]: Engineering", log);
            Assert.Contains("MitigationAPCost[1]: 4 Hours", log);
            Assert.Contains("MitigationDuration[1]: Lasts 5-7 Weeks", log);

            // PPE for Noise costs $50, taking the starting $1000 down to $950. Once mitigated,
            // Noise leaves the log.
            s.Run("click MitigationOption[0]");
            var screen = s.Screen();
            Assert.Contains("ControlText: Hand out hearing protection", Session.Section(screen, "MitigationPopup"));
            Assert.Contains("CashLabel: $950", screen);
            Assert.Contains("EnergyLabel: 6", screen);
            Assert.DoesNotContain("Noise", Rows(screen));

            s.Game.Player.Energy = 1;
            // One hour is too few for the Engineering option chosen here, so a Not Enough Hours
            // popup appears instead.
            s.Run("click CloseButton", "click EntrySelector[0]", "click MitigationOption[1]");
            Assert.Contains("Title: Not Enough Hours", Session.Section(s.Screen(), "GenericPopup"));

            // The "open: " prefix is what Application.OpenURL prints through Host.Print. The
            // assertion reads that printed line from the output of Run.
            Assert.Contains("open: file:", s.Run("click OKButton", "click HazardLogPanel/HelpButton"));
            s.Run("click LogToggle", "frames 10");
            Assert.Equal(-40f, frame.LocalRect.y);
        }

        [Fact]
        public void ActionsCostTheirHoursAndRevealOnlyTheirOwnNewHazardsOfThisPhase()
        {
            var s = new Session("DangerZone").SkipIntro();
            var game = s.Game;
            var player = game.Player;
            // These settings make the arithmetic exact: 10 hours, talking costs 1, and every other
            // action costs 3. Three talks leave 7, observing leaves 4, and inspecting leaves 1.
            game.Config.TalkActionCost = 1;
            game.Config.DefaultActionCost = 3;
            game.Config.MaxHazardRevealPerAction = 1;
            player.Energy = 10;
            Hazard[] revealed;

            // one hazard an action at most; a revealed one is not revealed again
            var talker = Source("stamping\\press operator");
            Assert.True(game.TryPerformAction(PlayerActionType.InvolveEmployee, talker, out revealed));
            Assert.Equal(9, player.Energy);
            var first = Assert.Single(revealed);
            // The second talk reveals a different hazard. The third finds none left, yet it still
            // costs its hour and still succeeds.
            Assert.True(game.TryPerformAction(PlayerActionType.InvolveEmployee, talker, out revealed));
            Assert.NotEqual(first, Assert.Single(revealed));
            Assert.True(game.TryPerformAction(PlayerActionType.InvolveEmployee, talker, out revealed));
            Assert.Empty(revealed);
            Assert.Equal(7, player.Energy);

            // only the hazards this action reveals here, and only those of the current phase
            game.Config.MaxHazardRevealPerAction = 3;
            // Even with up to three reveals allowed, observing the forklift reveals only StruckBy,
            // so Fire is not a hazard that this action reveals.
            var forklift = Source("receiving\\forklift");
            var charger = HazardOf(game, Hazard.HazardType.Fire);
            Assert.True(game.TryPerformAction(PlayerActionType.ObserveOperation, forklift, out revealed));
            Assert.Equal(HazardOf(game, Hazard.HazardType.StruckBy), Assert.Single(revealed));
            Assert.Equal(4, player.Energy);
            // Once Fire is moved to the next phase, the inspection still succeeds and spends its 3
            // hours, but it reveals nothing from a later phase.
            charger.Phase = game.ActivePhase + 1;
            Assert.True(game.TryPerformAction(PlayerActionType.VisualInspection, forklift, out revealed));
            Assert.Empty(revealed);
            Assert.False(charger.Revealed);

            // an action the player can't afford spends nothing and reveals nothing
            var degreaser = Source("stamping\\degreaser");
            var engagement = player.EmployeeEngagement;
            // The 3-hour inspection exceeds the 1 hour left, so it is refused and hours,
            // engagement, TimesInspected and the Chemical hazard all stay unchanged.
            Assert.False(game.TryPerformAction(PlayerActionType.VisualInspection, degreaser, out revealed));
            Assert.Equal(1, player.Energy);
            Assert.Equal(engagement, player.EmployeeEngagement);
            Assert.Equal(0, degreaser.GetComponent<Equipment>().TimesInspected);
            Assert.False(HazardOf(game, Hazard.HazardType.Chemical).Revealed);
        }

        [Fact]
        public void MitigationSpendsHoursAndCashAndTakesTheHazardOffTheLog()
        {
            var s = new Session("DangerZone").SkipIntro();
            var game = s.Game;
            var player = game.Player;
            var vapour = HazardOf(game, Hazard.HazardType.Chemical);
            // RevealHazard puts Chemical on the log directly, making it the only row.
            game.RevealHazard(vapour);
            s.Run("click LogToggle");
            Assert.Equal(new[] { "Chemical" }, Rows(s.Screen()));

            // With only 2 hours, the Engineering option is refused and neither hours nor cash are
            // spent.
            player.Energy = 2;
            Assert.False(game.TryMitigateHazard(vapour, vapour.EngineeringMitigation));
            Assert.Equal(2, player.Energy);
            Assert.Equal(1000, player.Cash);
            Assert.False(vapour.Mitigated);

            // Substitution takes the hours from 2 to 0 and the cash from $1000 to $400, so it
            // costs 2 hours and $600. It marks the hazard mitigated, counts it on its source and
            // in the turn log, and empties the log's rows.
            Assert.True(game.TryMitigateHazard(vapour, vapour.SubstitutionMitigation));
            Assert.Equal(0, player.Energy);
            Assert.Equal(400, player.Cash);
            Assert.True(vapour.Mitigated);
            Assert.Equal(1, vapour.LinkedSource.HazardsMitigated);
            Assert.Contains(vapour, game.TurnLog.MitigatedHazards);
            Assert.Empty(Rows(s.Screen()));
        }
    }
}
