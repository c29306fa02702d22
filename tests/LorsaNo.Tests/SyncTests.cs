using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using LorsaNo.Classes;
using LorsaNo.Models;
using Xunit;

namespace LorsaNo.Tests
{
    public class SyncTests : AppTest, IClassFixture<JalvaRiaStandIn>
    {
        readonly JalvaRiaStandIn jalvaRia;

        public SyncTests(JalvaRiaStandIn jalvaRia)
        {
            this.jalvaRia = jalvaRia;
            // App.Token is static and would carry over from an earlier test, so it is cleared for
            // each test to start without permission.
            App.Token = string.Empty;
            SaveSettings("127.0.0.1", "Phone1");
        }

        static void SaveScore(EnteredScore score) => App.Database.SaveScoreAsync(score).Wait();

        [Fact]
        public void PermissionIsGivenToAllowedDevicesOnly()
        {
            SaveSettings("127.0.0.2", "Phone1");
            Assert.Contains("ALERT Connection Timeout:", Do("1", "1"));

            SaveSettings("127.0.0.1", "Stranger");
            var refused = Do("1");
            Assert.StartsWith("== Request Permission", refused);
            Assert.Contains("JalvaRia refused permission", refused);
            Assert.Equal(string.Empty, App.Token);

            SaveSettings("127.0.0.1", "Phone1");
            Assert.StartsWith("== Sync with JalvaRia", Do("1"));
            Assert.NotEqual(string.Empty, App.Token);
            Assert.StartsWith("== JalvaRia-Assist Menu", Do("back"));
        }

        [Fact]
        public void GetCompetitionSavesItOnTheDeviceAndClearsTheScores()
        {
            Do("1", "1");
            SaveScore(new EnteredScore { TargetId = 1, DayNumber = 11, ScoringArea = "Bull", Shots = 1 });

            Assert.Contains("Information retrieved for: Club Shoot 2026", Do("1"));
            Assert.Equal(File.ReadAllText(jalvaRia.CompetitionFile), new Adhoc().GetResourceTextFile("competition.xml"));
            Assert.Empty(App.Database.GetScores());
        }

        [Fact]
        public void GetCompetitionNeedsATokenAndAnActiveCompetition()
        {
            App.Token = "not-from-jalvaria";
            SaveScore(new EnteredScore { TargetId = 1, DayNumber = 11, ScoringArea = "Bull", Shots = 1 });
            var forbidden = Do("1", "1");
            Assert.Contains("ALERT Forbidden:", forbidden);
            Assert.Contains("== Request Permission", forbidden);
            Assert.Equal(string.Empty, App.Token);
            Assert.NotEmpty(App.Database.GetScores());

            Do("1");
            File.Delete(jalvaRia.CompetitionFile);
            try
            {
                Assert.Contains("ALERT No Active Competition:", Do("1"));
            }
            finally
            {
                jalvaRia.RestoreCompetition();
            }
        }

        [Fact]
        public void UdpSocketsHandOnEachDatagramWhole()
        {
            // Enough free pool threads that the next datagram's callback need not wait for this handler.
            ThreadPool.SetMinThreads(8, 8);
            var received = new List<string>();
            var server = new UDPSocket();
            server.MessageReceived += (s, e) =>
            {
                Thread.Sleep(200);
                lock (received) received.Add(server.Message.Message);
            };
            server.BroadcastServer(8089);

            var client = new UDPSocket();
            client.localAddresses = new List<IPAddress> { IPAddress.IPv6Loopback, IPAddress.Loopback };
            client.SendBroadCast("broadcast", 8089);
            Thread.Sleep(100);
            client.Send("direct", "127.0.0.1", 8089);

            // Waits at most 50 × 100 ms = 5 s for both datagrams, because each call of the handler
            // first sleeps 200 ms.
            for (int wait = 0; wait < 50 && received.Count < 2; wait++)
                Thread.Sleep(100);
            lock (received) Assert.Equal(new[] { "broadcast", "direct" }, received);
        }

        [Fact]
        public void UploadSendsEveryStoredScore()
        {
            Do("1", "1", "1");
            SaveScore(new EnteredScore { TargetId = 1, DayNumber = 11, ScoringArea = "Bull", Shots = 2, Score = 10 });
            SaveScore(new EnteredScore { TargetId = 3, DayNumber = 12, Score = 12.5 });

            Assert.Contains("Send 2 of 2", Do("2"));
            Assert.Equal("score: target 1, day number 11, area Bull, shots 2, score 10", jalvaRia.NextScore());
            // Target 3's score has no scoring area and no shots set, so the line shows an empty
            // area and 0 shots.
            Assert.Equal("score: target 3, day number 12, area , shots 0, score 12.5", jalvaRia.NextScore());
        }

        [Fact]
        public void UploadStopsAtAnUnknownCompetitorOrAnotherCompetition()
        {
            Do("1", "1", "1");
            SaveScore(new EnteredScore { TargetId = 1, DayNumber = 99, ScoringArea = "Bull", Shots = 1, Score = 10 });
            Assert.Contains("ALERT Competitor Not Found: Competitor (99)", Do("2"));

            File.WriteAllText(jalvaRia.CompetitionFile, File.ReadAllText(jalvaRia.CompetitionFile).Replace("Club Shoot 2026", "Autumn Shoot"));
            try
            {
                Assert.Contains("ALERT Different Event:", Do("2"));
            }
            finally
            {
                jalvaRia.RestoreCompetition();
            }
        }
    }
}
