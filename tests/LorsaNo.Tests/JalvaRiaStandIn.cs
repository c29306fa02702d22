using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace LorsaNo.Tests
{
    /// <summary>Runs the JalvaRia stand-in on loopback for a test class, allowing device Phone1.</summary>
    public sealed class JalvaRiaStandIn : IDisposable
    {
        public readonly string CompetitionFile = Path.Combine(AppTest.DataFolder, "jalvaria", "competition.xml");
        readonly BlockingCollection<string> printed = new BlockingCollection<string>();
        readonly Process process;

        public JalvaRiaStandIn()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(CompetitionFile));
            RestoreCompetition();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "JalvaRia.dll"));
            start.ArgumentList.Add(CompetitionFile);
            start.ArgumentList.Add("Phone1");
            process = Process.Start(start);
            // The handler is attached before BeginOutputReadLine so that no line is missed; e.Data
            // is null once the output closes.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) printed.Add(e.Data); };
            process.BeginOutputReadLine();
            // Its first line says that it serves.
            if (!printed.TryTake(out _, TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the JalvaRia stand-in did not start");
        }

        public void RestoreCompetition() => File.Copy(AppTest.ExampleCompetition, CompetitionFile, true);

        /// <summary>The next score line that JalvaRia printed.</summary>
        public string NextScore()
        {
            // Gives null after ten seconds without a new line, so a score that was never printed
            // fails its assertion instead of hanging the test.
            while (printed.TryTake(out string line, TimeSpan.FromSeconds(10)))
                if (line.StartsWith("score:"))
                    return line;
            return null;
        }

        public void Dispose() => process.Kill(true);
    }
}
