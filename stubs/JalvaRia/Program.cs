// JalvaRia stand-in: a small working replacement for the JalvaRia scoring server, which can't be had
// here, written from the app's calls. It serves on loopback port 8080: over UDP it gives a token to
// each allowed device, over HTTP it hands out the active competition (GetCompetition) and takes the
// scores (PostProducts). Start: JalvaRia COMPETITION.xml DEVICE...
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;

namespace JalvaRia
{
    public static class Program
    {
        static string competitionFile;
        static HashSet<string> devices;
        // Each token that JalvaRia gave out, with the name of the competition it took (null until then).
        static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentQueue<string> scores = new ConcurrentQueue<string>();

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: JalvaRia COMPETITION.xml DEVICE...");
                Environment.Exit(2);
            }
            competitionFile = Path.GetFullPath(args[0]);
            devices = new HashSet<string>(args.Skip(1));

            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8080));
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:8080/");
            http.Prefixes.Add("http://localhost:8080/");
            http.Start();
            Console.WriteLine($"JalvaRia stand-in on loopback port 8080, competition {competitionFile}, devices: {string.Join(", ", devices)}");

            Task.Run(async () =>
            {
                while (true)
                {
                    var request = await udp.ReceiveAsync();
                    string device = Encoding.ASCII.GetString(request.Buffer);
                    string token = "0";
                    if (devices.Contains(device))
                    {
                        token = Guid.NewGuid().ToString("N");
                        tokens[token] = null;
                    }
                    Console.WriteLine($"permission for {device}: {(token == "0" ? "refused" : "granted")}");
                    byte[] answer = Encoding.ASCII.GetBytes(token);
                    await udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
                }
            });

            while (true)
            {
                var context = http.GetContext();
                int status;
                string body;
                try
                {
                    (status, body) = Answer(context.Request);
                }
                catch (Exception e)
                {
                    (status, body) = (400, e.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static (int, string) Answer(HttpListenerRequest request)
        {
            string token = request.QueryString["token"] ?? string.Empty;
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith("/api/values/", StringComparison.OrdinalIgnoreCase))
                return (404, "Not found");
            if (!tokens.TryGetValue(token, out string taken))
                return (403, "Forbidden");
            if (!File.Exists(competitionFile))
                return (501, "No active competition");

            string text = File.ReadAllText(competitionFile);
            var xml = new XmlDocument();
            xml.LoadXml(text);
            var competition = xml.DocumentElement;
            string name = competition.GetAttribute("name");

            if (path.EndsWith("/GetCompetition", StringComparison.OrdinalIgnoreCase))
            {
                tokens[token] = name;
                return (200, text);
            }
            if (!path.EndsWith("/PostProducts", StringComparison.OrdinalIgnoreCase))
                return (404, "Not found");

            if (taken != null && taken != name)
                return (406, "Different competition");

            string json;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                json = reader.ReadToEnd();
            var score = JsonDocument.Parse(json).RootElement;
            string Value(string key) => score.TryGetProperty(key, out var value) ? value.ToString() : string.Empty;
            string targetId = Value("TargetID"), dayNumber = Value("DayNumber"), area = Value("ScoringArea");

            var target = Find(competition, "target", "targetid", targetId);
            if (target == null)
                return (404, $"Target {targetId} is not in {name}");
            if (Find(competition, "competitor", "daynumber", dayNumber) == null)
                return (404, $"Competitor {dayNumber} is not in {name}");
            if (area != string.Empty && Find(target, "area", "name", area) == null)
                return (404, $"Scoring area {area} is not on target {targetId}");

            string line = $"score: target {targetId}, day number {dayNumber}, area {area}, shots {Value("Shots")}, score {Value("Score")}";
            scores.Enqueue(line);
            Console.WriteLine(line);
            return (200, "OK");
        }

        static XmlElement Find(XmlNode parent, string tag, string attribute, string value) =>
            parent.SelectNodes(tag).Cast<XmlElement>().FirstOrDefault(element => element.GetAttribute(attribute) == value);
    }
}
