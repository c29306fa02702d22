using System;
using System.IO;
using System.Runtime.CompilerServices;
using FormsHost;
using LorsaNo;
using LorsaNo.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorsaNo.Tests
{
    /// <summary>
    /// Starts the real App on the host, as FormsHost does, with the app's data in a temporary folder.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "LorsaNo.Tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string ExampleCompetition = Path.Combine(AppContext.BaseDirectory, "competition.xml");

        [ModuleInitializer]
        internal static void KeepDataInTemporaryFolder()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(DataFolder, true);
        }

        protected readonly Host Host = new Host();
        protected readonly string Menu;

        protected AppTest()
        {
            Menu = Host.Start();
        }

        /// <summary>Runs the commands one after the other and returns what the last one printed.</summary>
        protected string Do(params string[] commands)
        {
            string printed = null;
            foreach (var command in commands)
                printed = Host.Do(command);
            return printed;
        }

        protected static void SaveSettings(string server, string device)
        {
            var data = App.Database.GetMainData() ?? new MainData();
            data.ServerName = server;
            data.DeviceName = device;
            App.Database.SaveMainDataAsync(data).Wait();
        }

        public void Dispose() => Host.Dispose();
    }
}
