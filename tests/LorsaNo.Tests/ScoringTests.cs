/*
 * Drives the scoring pages through the host's numbered commands. Before each test, the example
 * competition is written into the app's competition file and all stored scores are cleared.
 * Assertions check both the printed page text and the scores saved in the database, which Shots
 * reads per competitor and target.
 */
using System.IO;
using System.Linq;
using System.Net;
using LorsaNo.Classes;
using Xunit;

namespace LorsaNo.Tests
{
    /// <summary>Menu → Scores → a target of the example competition on the device.</summary>
    public class ScoringTests : AppTest
    {
        public ScoringTests()
        {
            new Adhoc().SaveResourceTextFile("competition.xml", File.ReadAllText(ExampleCompetition));
            App.Database.ClearScores().Wait();
        }

        /// <summary>
        /// Ordering by ScoringArea keeps array positions stable, so {2, 1, 1} means competitor 11's
        /// shots on target 1, one entry per area in name order.
        /// </summary>
        static int[] Shots(int dayNumber, int targetId) =>
            App.Database.GetScores(dayNumber, targetId).OrderBy(score => score.ScoringArea).Select(score => score.Shots).ToArray();

        [Fact]
        public void PickTargetListsTheTargetsOrSaysThereIsNoCompetition()
        {
            var targets = Do("2");
            Assert.Contains("[1] Button: Bullseye", targets);
            Assert.Contains("[3] Button: Group", targets);

            // Removing competition.xml from the data folder makes the target list show its
            // no-competition message when it is opened again.
            File.Delete(Path.Combine(DataFolder, "competition.xml"));
            Assert.Contains("No Competition loaded onto device!", Do("back", "2"));
        }

        [Fact]
        public void ScoringTargetCountsTheShotsPerAreaForEachCompetitor()
        {
            Assert.StartsWith("== Selected Target: Bullseye", Do("2", "1"));
            Assert.Contains("ALERT Day Number:", Do("5"));
            Assert.Contains("Competitor 99 not on list", Do("1 99"));
            Assert.Contains("Scores for: Anna Berg", Do("1 11"));
            Do("2 2", "3 1");
            Assert.Contains("Total Score: 27", Do("4 1"));
            Do("5", "1 12", "3 1", "5");
            Assert.Equal(new[] { 2, 1, 1 }, Shots(11, 1));
            Assert.Equal(new[] { 0, 1, 0 }, Shots(12, 1));

            var again = Do("1 11");
            Assert.Contains("[2] Stepper: 2\n", again);
            Assert.Contains("Total Score: 27", again);

            // Raising stepper 2 to 4 gives 4 + 1 + 1 = 6 shots, more than five, so saving is
            // refused and the stored shots stay {2, 1, 1}.
            Assert.Contains("ALERT Maximum Shots: There is more than 5 shots!", Do("2 4", "5"));
            Assert.Equal(new[] { 2, 1, 1 }, Shots(11, 1));
        }

        [Fact]
        public void HitMissAddsTheTargetScoreForEachHit()
        {
            Do("2", "2", "1 11", "2");
            Assert.Contains("Total Score: 6", Do("4"));
            Do("6", "1 12", "6");

            var anna = App.Database.GetScores(11, 2).Single();
            // Rows 0 and 2 were ticked, so the test expects 2 shots, a score of 6 (3 per hit) and
            // a tag that names both rows.
            Assert.Equal((6.0, 2, "|row0||row2|"), (anna.Score, anna.Shots, anna.Tag));
            var again = Do("1 11");
            Assert.Contains("[2] CheckBox: on\n", again);
            Assert.Contains("[3] CheckBox: off\n", again);
            Assert.Contains("[4] CheckBox: on\n", again);
            Assert.Contains("Scores for: Kai Lund", Do("1 12"));
        }

        [Fact]
        public void GroupingSavesTheMeasurementAsTheScore()
        {
            Do("2", "3", "1 11", "2 12.5", "3", "1 12", "2 7", "3");
            Assert.Equal(12.5, App.Database.GetScores(11, 3).Single().Score);
            Assert.Contains("[2] Entry (): 12.5\n", Do("1 11"));
            // Competitor 13 has no stored grouping, so the entry shows 0.
            Assert.Contains("[2] Entry (): 0\n", Do("1 13"));
        }

        [Fact]
        public void LoopbackIsReachableAndHasABroadcastAddress()
        {
            Assert.True(Adhoc.IsReachable("127.0.0.1"));
            Assert.Equal(IPAddress.Parse("127.255.255.255"), UDPSocket.GetBroadcastAddress(IPAddress.Loopback));
        }
    }
}
