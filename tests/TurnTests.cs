/*
 * Drives the DangerZone plant through typed commands, or straight through Game calls where a test
 * needs exact control, and checks the printed screen and the game's state. Plant gives each test
 * the same start: the intro skipped, the random seed fixed, and each hazard's probability set to 1
 * or 0 so only the listed types can cause incidents. NextTurn sets employee engagement separately
 * for the end of a turn and for the start of the next.
 */
using System.Linq;
using Crucible.UI;
using UnityEngine;
using Xunit;

using Type = Hazard.HazardType;

namespace Tests
{
    public class TurnTests
    {
        /// <summary>The plant past its intro, seeded, with no hazard able to cause an incident but those given
        /// (and so no cash goal: with nothing to drain it, the cash would reach it within a few weeks).</summary>
        static Session Plant(params Type[] certain)
        {
            var s = new Session("DangerZone").SkipIntro();
            // Seeding after SkipIntro makes the later draws repeat from run to run, which the
            // exact incidents and reports asserted below rely on.
            UnityEngine.Random.seed = 1;
            s.Game.Config.CashGoal = int.MaxValue;
            foreach (var h in s.Game.Hazards)
            {
                // Plant(Type.Ergonomic) gives every ergonomic hazard 1 and the rest 0, while
                // Plant() leaves no hazard able to cause an incident.
                h.Probability = certain.Contains(h.Type) ? 1 : 0;
            }
            return s;
        }

        static Hazard Find(Session s, Type type)
        {
            return s.Game.Hazards.First(h => h.Type == type);
        }

        /// <summary>Ends the turn with that engagement, then begins the next with the other.</summary>
        static string NextTurn(Session s, int endingEngagement, int nextEngagement)
        {
            // Engagement is overwritten before each click, so whatever the end of the turn did to
            // it does not carry into the start of the next.
            s.Game.Player.EmployeeEngagement = endingEngagement;
            var printed = s.Run("click EndTurnButton");
            s.Game.Player.EmployeeEngagement = nextEngagement;
            // Run clears the captured output on each call, so both printouts are joined here.
            return printed + s.Run("click NextTurnButton");
        }

        static Rect Drawer(string ui)
        {
            // The y value of the Frame widget's local rectangle tells an open drawer from a closed
            // one.
            return Session.Object(ui).GetComponent<UserInterface>().GetWidget("Frame").LocalRect;
        }

        [Fact]
        public void EndingATurnShowsTheReportThenTheIncidentAndWorkerReports()
        {
            var s = Plant(Type.Ergonomic);
            // Set to 1 here, and the test then expects a worker's hazard report once the incident
            // report is closed.
            s.Game.Config.VoluntaryInvolvementChance = 1;

            s.Run("click EndTurnButton");
            var screen = s.Screen();
            Assert.Contains("Title: Week 1 Report", screen);
            Assert.Contains("CashEarned: $1,000", screen);
            Assert.Contains("CashLabel: $1,600", screen); // 1000 - 400 upkeep + 1000 earned

            // Set between the two clicks, as NextTurn does, so the turn that begins sees 80.
            s.Game.Player.EmployeeEngagement = 80;
            s.Run("click NextTurnButton");
            screen = s.Screen();
            Assert.Contains("TurnCounter: Week 2", screen);
            Assert.Contains("Injury: Back Strain", screen);
            Assert.Contains("Location: Shipping - Kim Novak", screen);
            Assert.Contains("DirectCost: $600", screen);
            // This is the $1,600 left after week one, less the back strain's $600 direct cost.
            Assert.Contains("CashLabel: $1,000", screen);
            // The worker report waits until the incident report is closed.
            Assert.DoesNotContain("[EmployeeReport]", screen);

            s.Run("click OKButton");
            screen = s.Screen();
            Assert.DoesNotContain("[IncidentReport]", screen);
            Assert.Contains("Hazard Reported by Dana Ortiz", screen);
            Assert.Contains("HazardType: Struck By", screen);
        }

        [Fact]
        public void InvestigatingAnIncidentFromTheActionBarAndThePopup()
        {
            var s = Plant(Type.Ergonomic);
            NextTurn(s, 50, 50);
            s.Run("click OKButton", "click InvestigateToggle");

            // With no hours, the click opens the Not Enough Hours popup instead, and after OK the
            // toggle still offers the one-hour first level.
            s.Game.Player.Energy = 0;
            s.Run("click IncidentToggle[0]");
            var screen = s.Screen();
            Assert.Contains("Not Enough Hours", screen);
            s.Run("click OKButton");
            screen = s.Screen();
            Assert.DoesNotContain("No More Information", screen);
            Assert.Contains("IncidentToggle[0]: Back Strain (1 hour)", screen);

            s.Game.Player.Energy = 10;
            // With 10 hours, two clicks open the investigation, and the one-hour first level
            // leaves 9.
            s.Run("click IncidentToggle[0]", "click IncidentToggle[0]");
            screen = s.Screen();
            Assert.Contains("[IncidentInvestigation]", screen);
            Assert.Contains("HazardType: Ergonomic", screen);
            Assert.Contains("InvestigateLabel: Continue investigating (2 hours)", screen);
            Assert.Contains("EnergyLabel: 9", screen);

            // Involving the shipping packer and investigating again costs 2 more hours, from 9 to
            // 7, and reveals the electrical hazard; after that only Finish is offered.
            s.Run("click FinishButton", "click InvolveEmployeesToggle", "pick shipping\\packer", "click InvestigateButton");
            screen = s.Screen();
            Assert.Contains("HazardType: Electrical", screen);
            Assert.Contains("FinishButton: Finish", screen);
            Assert.DoesNotContain("ContinueButton", screen);
            Assert.DoesNotContain("Continue investigating", screen);
            Assert.Contains("EnergyLabel: 7", screen);
            Assert.True(Find(s, Type.Electrical).Revealed);

            s.Run("click FinishButton");
            screen = s.Screen();
            Assert.DoesNotContain("[IncidentInvestigation]", screen);
            Assert.Contains("InvestigateToggle: Investigate [ ] (disabled)", screen);
        }

        [Fact]
        public void ConvertingHoursGivesCashAtTheConfiguredRate()
        {
            var s = Plant();
            s.Game.Config.CashPerEnergy = 25;

            // Sliding to 4 hours previews 4 × $25 = $100; OK then gives $1,000 + $100 = $1,100 and
            // leaves 10 − 4 = 6 hours.
            s.Run("click EarnMoneyButton", "slide Points 4");
            var screen = s.Screen();
            Assert.Contains("Points = 4", screen);
            Assert.Contains("You will earn: 4 hours × $25 = $100", screen);

            s.Run("click OKButton");
            screen = s.Screen();
            Assert.DoesNotContain("[EarnMoneyPopup]", screen);
            Assert.Contains("CashLabel: $1,100", screen);
            Assert.Contains("EnergyLabel: 6", screen);
            Assert.Equal(100, s.Game.TurnLog.CashEarned);

            // Cancel discards the slider choice, so cash and hours stay at $1,100 and 6.
            s.Run("click EarnMoneyButton", "slide Points 3", "click CancelButton");
            screen = s.Screen();
            Assert.DoesNotContain("[EarnMoneyPopup]", screen);
            Assert.Contains("CashLabel: $1,100", screen);
            Assert.Contains("EnergyLabel: 6", screen);
        }

        [Fact]
        public void DrawersListThisTurnsFixesAndIncidentCostsAndSlide()
        {
            var s = Plant(Type.Ergonomic);
            // Revealing the charger gives the log an entry; its first fix is applied through the
            // popup and listed with its 1-hour cost.
            s.Game.RevealHazard(Find(s, Type.Fire));
            s.Run("click LogToggle", "click EntrySelector[0]", "click MitigationOption[0]", "click CloseButton");
            var screen = s.Screen();
            Assert.Contains("EntryDescription[0]: Move the cardboard away from the charger", screen);
            Assert.Contains("EntryEnergy[0]: 1", screen);

            // While closed, the details drawer rests at y −400; five frames after its toggle it
            // reads 0.
            Assert.Equal(-400, Drawer("DetailsPanel").y);
            s.Run("click DetailsPanel/Toggle", "frames 5");
            Assert.Equal(0, Drawer("DetailsPanel").y);
            Assert.Contains("Toggle: Hide Details [x]", s.Screen());
            s.Run("click DocumentsPanel/Toggle", "frames 5");
            Assert.Equal(0, Drawer("DocumentsPanel").y);

            // After the turn changes, the list shows this turn's $600 incident cost instead of
            // last turn's fix, and the drawer stays open.
            NextTurn(s, 50, 50);
            screen = s.Screen();
            Assert.Contains("EntryDescription[0]: Back strain: treatment and lost time", screen);
            Assert.Contains("EntryCash[0]: $600", screen);
            Assert.DoesNotContain("charger", screen);

            s.Run("click DetailsPanel/Toggle", "frames 5");
            Assert.Equal(-400, Drawer("DetailsPanel").y);
            Assert.Contains("Toggle: Show Details [ ]", s.Screen());
        }

        [Fact]
        public void IncidentsWaitForTheFirstTurnNeedAChanceAndStayWithinTheSeverityCap()
        {
            // Fire and machine hazards are certain, but FirstIncidentTurn 3 keeps week 2 free of
            // incidents.
            var s = Plant(Type.Fire, Type.Machine);
            s.Game.Config.FirstIncidentTurn = 3;
            var charger = Find(s, Type.Fire);
            var unguarded = Find(s, Type.Machine); // severity High

            NextTurn(s, 50, 50);
            Assert.Empty(s.Game.TurnLog.NewIncidents);

            // engagement 50: severity Low at most
            NextTurn(s, 50, 50);
            // At week 3 the new turn's engagement of 50 lets only the Low-severity charger
            // through, even though the High-severity press is certain too.
            Assert.Equal(new[] { charger }, s.Game.TurnLog.NewIncidents.Select(i => i.Cause));

            // engagement 30: any severity; the forklift, with an incident already, is left out
            NextTurn(s, 50, 30);
            // Ending at 50 but starting at 30 lets the press through, so the cap follows the
            // engagement set as a turn begins.
            Assert.Equal(new[] { unguarded }, s.Game.TurnLog.NewIncidents.Select(i => i.Cause));
            Assert.All(s.Game.IncidentsOccurred, i => Assert.NotEqual(0, i.Cause.Probability));
        }

        [Fact]
        public void AnIncidentFallsOnlyOnAHazardWithAChance()
        {
            var s = Plant();
            var game = s.Game;
            var charger = Find(s, Type.Fire); // severity Low, listed before other Low hazards with no chance
            // Plant() left every hazard at 0, so the charger is the only one with a chance.
            charger.Probability = 0.2f;
            game.Config.FirstIncidentTurn = 1;

            // Thirty turns run straight through the Game, without the screens, give the 0.2 chance
            // enough tries, and the fixed seed makes the result repeat.
            for (var turn = 0; turn < 30; turn++)
            {
                game.Player.EmployeeEngagement = 50;
                game.EndTurn();
                game.Player.EmployeeEngagement = 50;
                game.BeginNextTurn();
            }
            Assert.NotEmpty(game.IncidentsOccurred);
            Assert.All(game.IncidentsOccurred, i => Assert.Same(charger, i.Cause));
        }

        [Fact]
        public void ManagementFailureTiersAndItsEnd()
        {
            var s = Plant();

            // a week with no safety work takes the low branch: management involvement falls
            s.Game.Player.EmployeeEngagement = 25;
            s.Run("click EndTurnButton");
            var screen = s.Screen();
            // Ending at engagement 25 brings management involvement to 80 and raises the failure
            // as both a popup and the first toast.
            Assert.Equal(80, s.Game.Player.ManagementInvolvement);
            Assert.True(s.Game.ManagementFailure);
            Assert.Contains("Title: Management Failure", screen);
            Assert.Contains("ToastTitle[0]: Management Failure", screen);
            s.Run("click OKButton", "click NextTurnButton");

            s.Game.Player.EmployeeEngagement = 10;
            s.Run("click EndTurnButton");
            screen = s.Screen();
            // A second failing week, at 10, escalates the toast without another popup.
            Assert.Contains("ToastTitle[0]: Severe Management Failure", screen);
            Assert.DoesNotContain("[GenericPopup]", screen);
            s.Run("click NextTurnButton");

            s.Game.Player.EmployeeEngagement = 60;
            s.Run("click EndTurnButton");
            screen = s.Screen();
            Assert.False(s.Game.ManagementFailure);
            Assert.Contains("Title: Management Failure Over", screen);
            Assert.DoesNotContain("ToastTitle", screen);

            // a busy week, five actions, takes the high branch: involvement rises, engagement decays by one share
            s.Run("click OKButton", "click NextTurnButton");
            // Each target is picked and inspected and its popups are closed, five actions in all.
            foreach (var target in new[] { "receiving", "stamping", "shipping", "stamping\\press", "receiving\\forklift" })
            {
                s.Run("pick " + target, "click InspectButton", "click CloseButton", "click CancelButton");
            }
            var engagement = s.Game.Player.EmployeeEngagement;
            s.Run("click EndTurnButton");
            Assert.Equal(70, s.Game.Player.ManagementInvolvement);
            // Engagement falls by exactly the configured decay from its value before the click.
            Assert.Equal(engagement - s.Game.Config.EngagementDecayPerTurn, s.Game.Player.EmployeeEngagement);
        }

        [Fact]
        public void EngagementBonusAndItsEnd()
        {
            var s = Plant();
            s.Game.Config.VoluntaryInvolvementChance = 0;

            // decay takes 9 at the end of a turn with few hours on safety
            NextTurn(s, 75, 50);
            // 75 less the decay of 9 is 66, and that turn ends without the bonus; ending at 80
            // below earns it.
            Assert.False(s.Game.EngagementBonus);
            Assert.DoesNotContain("Engaged", s.Screen());

            s.Game.Player.EmployeeEngagement = 80;
            s.Run("click EndTurnButton");
            var screen = s.Screen();
            Assert.True(s.Game.EngagementBonus);
            Assert.Contains("Title: Workers Are Engaged", screen);
            Assert.Contains("ToastTitle[0]: Engaged Workers", screen);
            s.Run("click OKButton", "click NextTurnButton");

            // A second bonus week, at 100, escalates the toast without another popup.
            s.Game.Player.EmployeeEngagement = 100;
            s.Run("click EndTurnButton");
            screen = s.Screen();
            Assert.Contains("ToastTitle[0]: Highly Engaged Workers", screen);
            Assert.DoesNotContain("[GenericPopup]", screen);
            s.Run("click NextTurnButton");

            s.Game.Player.EmployeeEngagement = 50;
            s.Run("click EndTurnButton");
            screen = s.Screen();
            Assert.False(s.Game.EngagementBonus);
            Assert.Contains("Title: Engagement Has Dropped", screen);
            Assert.DoesNotContain("ToastTitle", screen);
        }

        [Fact]
        public void AFixExpiresAfterItsTurns()
        {
            var s = Plant();
            var charger = Find(s, Type.Fire);
            s.Game.RevealHazard(charger);
            Assert.True(s.Game.TryMitigateHazard(charger, charger.GenericMitigation));
            // With 1 turn left, the fix survives the end of week 1 and runs out at the end of week
            // 2.
            charger.MitigationTurnsLeft = 1;

            NextTurn(s, 50, 50);
            Assert.True(charger.Mitigated);

            var printed = s.Run("click EndTurnButton");
            // Expiry also un-reveals the hazard and lists it in the turn log.
            Assert.False(charger.Mitigated);
            Assert.False(charger.Revealed);
            Assert.Contains(charger, s.Game.TurnLog.ExpiredMitigations);
            Assert.Contains("sound: fix expired", printed);
            Assert.Contains("ExpirationText: Some of your fixes have run out.", s.Screen());
        }

        [Fact]
        public void WorkersAreRatedByTheHazardsTheyFace()
        {
            var s = Plant();
            Employee driver = null, presser = null, packer = null;
            foreach (var e in s.Game.Employees)
            {
                if (e.name.EndsWith("driver")) driver = e;
                if (e.name.EndsWith("operator")) presser = e;
                if (e.name.EndsWith("packer")) packer = e;
            }
            // scores (severity x exposure of the area's hazards): packer 7, driver 13, operator 16
            Assert.Equal(new float[] { 0, 0, 1 }, new[] { packer.RiskRating, driver.RiskRating, presser.RiskRating });

            // a worker with no hazards makes four scores (0, 7, 13, 16): the thirds move up
            var welder = new GameObject("annex\\welder");
            welder.transform.parent = s.Game.Environment.transform;
            welder.AddComponent<Employee>();
            NextTurn(s, 50, 50);
            // The welder is rated after NextTurn; with it counted, the welder and packer rate 0,
            // the driver 1 and the operator 2.
            Assert.Equal(new float[] { 0, 0, 1, 2 },
                new[] { welder.GetComponent<Employee>().RiskRating, packer.RiskRating, driver.RiskRating, presser.RiskRating });

            // fixing the unguarded press (3 x 2) takes the operator to 10, below the driver
            var unguarded = Find(s, Type.Machine);
            s.Game.RevealHazard(unguarded);
            s.Game.TryMitigateHazard(unguarded, unguarded.PPEMitigation);
            // Ratings update as soon as the fix is applied, with no turn passing: scores 0, 7, 10
            // and 13 give the driver 2 and the operator 1.
            Assert.Equal(new float[] { 2, 1 }, new[] { driver.RiskRating, presser.RiskRating });
        }

        [Fact]
        public void InvestigationLevelsCostAndRevealStepByStep()
        {
            var s = Plant();
            // The two levels paid for below cost exactly 4 + 6 = 10 hours.
            s.Game.Config.IncidentInvestigationCosts = new[] { 4, 6, 9 };
            var unguarded = Find(s, Type.Machine);
            // The first incident without a cause serves as a template; ActivateIncident ties it to
            // the press and logs one new incident.
            var template = s.Game.Incidents.First(i => i.Cause == null);
            s.Game.ActivateIncident(template, unguarded, false);
            var incident = s.Game.TurnLog.NewIncidents.Single();

            // cause first, then the rest of the press and the stamping area
            Assert.True(incident.CanBeInvestigated);
            Assert.Empty(incident.CurrentRevealedHazards);
            Assert.Equal(4, incident.NextEnergyCost);

            // Advancing by hand shows the next level's hazards and cost without spending hours,
            // and resetting restores the first cost.
            incident.AdvanceInvestigationLevel();
            Assert.Equal(new[] { unguarded }, incident.CurrentRevealedHazards);
            Assert.Equal(6, incident.NextEnergyCost);
            incident.ResetInvestigationLevel();
            Assert.Equal(4, incident.NextEnergyCost);

            s.Game.Player.Energy = 3;
            // 3 hours are less than the 4 needed, so the attempt fails and the level stays where
            // it was.
            Assert.False(s.Game.TryInvestigateIncident(incident));
            Assert.Equal(4, incident.NextEnergyCost);

            s.Game.Player.Energy = 10;
            Assert.True(s.Game.TryInvestigateIncident(incident));
            Assert.True(s.Game.TryInvestigateIncident(incident));
            Assert.Equal(0, s.Game.Player.Energy);
            // The revealed list now holds only the second level's hazards, not the press from the
            // first.
            Assert.Equal(new[] { Type.Chemical, Type.Noise }, incident.CurrentRevealedHazards.Select(h => h.Type).OrderBy(t => t));
            Assert.All(incident.CurrentRevealedHazards, h => Assert.True(h.Revealed));
            // After two paid levels the next cost reads 0 and no further investigation is
            // possible, so the 9 is never charged here.
            Assert.Equal(0, incident.NextEnergyCost);
            Assert.False(incident.CanBeInvestigated);

            incident.ResetInvestigationLevel();
            // Even back at the first level, having no turns left or being inactive blocks
            // investigation.
            incident.TurnsLeftToInvestigate = 0;
            Assert.False(incident.CanBeInvestigated);
            incident.TurnsLeftToInvestigate = 1;
            incident.Active = false;
            Assert.False(incident.CanBeInvestigated);
        }
    }
}
