/*
 * Checks that starting the DangerZone level shows week 1, $1,000 cash, 10 hours and 10 hours left
 * to earn, with game turn 1 and no hazard yet revealed.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class PlantTests
    {
        [Fact]
        public void StartingAScenarioShowsTurnOneCashAndHours()
        {
            var s = new Session("DangerZone");
            var screen = s.Screen();

            Assert.Contains("TurnCounter: Week 1", screen);
            Assert.Contains("CashLabel: $1,000", screen);
            Assert.Contains("EnergyLabel: 10", screen);
            Assert.Contains("EarningsLabel: 10 hours left", screen);
            Assert.Equal(1, s.Game.Turn);
            Assert.All(s.Game.Hazards, h => Assert.False(h.Revealed));
        }
    }
}
