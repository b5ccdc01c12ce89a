using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FensalixServices;
using Microsoft.Phone.BackgroundAudio;
using PhoneHost;
using Xunit;

// One app at a time: the phone has one UI thread and one working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fensalix.App.Tests
{
    /// <summary>
    /// The phone running the app in-process on a temporary data folder, with the services stand-in
    /// behind it; Run takes the shell's lines (see DESIGN.md) and returns what they printed.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        static Server _server;
        readonly Shell _shell = new Shell();

        /// <summary>Starts the app on dataDir (a new temporary folder if null), from launchUri if given.</summary>
        public PhoneSession(string launchUri = null, string dataDir = null)
        {
            StartServices();
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "fensalix-" + Guid.NewGuid().ToString("N"));
            Started = _shell.Start(DataDir, launchUri);
        }

        public string DataDir { get; private set; }

        /// <summary>What the start printed.</summary>
        public IList<string> Started { get; private set; }

        public IList<string> Run(string line)
        {
            return _shell.Run(line);
        }

        /// <summary>Runs the lines in turn; returns all they printed.</summary>
        public List<string> Script(params string[] lines)
        {
            var output = new List<string>();
            foreach (var line in lines) output.AddRange(Run(line));
            return output;
        }

        /// <summary>Quits the app and stops the player; the data folder stays for a next session.</summary>
        public void Dispose()
        {
            if (!_shell.Closed) _shell.Run("quit");
            if (BackgroundAudioPlayer.Instance.PlayerState != PlayState.Stopped) BackgroundAudioPlayer.Instance.Stop();
            BackgroundAudioPlayer.WaitIdle(TimeSpan.FromSeconds(5));
        }

        /// <summary>A new temporary data folder holding a copy of dataDir's files.</summary>
        public static string CopyOf(string dataDir)
        {
            var to = Path.Combine(Path.GetTempPath(), "fensalix-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(dataDir, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to + file.Substring(dataDir.Length)));
                File.Copy(file, to + file.Substring(dataDir.Length));
            }
            return to;
        }

        /// <summary>The services' data folder, a copy reset at each session's start: a test may edit it between syncs.</summary>
        public static string ServicesData { get; private set; }

        static void StartServices()
        {
            var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            ServicesData = ServicesData ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fensalix-services-" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var file in Directory.GetFiles(data)) File.Copy(file, Path.Combine(ServicesData, Path.GetFileName(file)), true);
            if (_server != null) return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("FENSALIX_GOOGLE_URL", url);
            Environment.SetEnvironmentVariable("FENSALIX_ZUNE_URL", url);
            // Started off the test's context, which would wait for the server's loop to end.
            _server = Task.Run(() => Server.Start(port, ServicesData)).Result;
        }
    }
}
