using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PortalServer;
using Xunit;

namespace DorneLio.Tests.Helpers
{
    /// <summary>Runs the app on the Android host as a user does: commands in, screen out. One data folder a phone.</summary>
    public sealed class Phone : IDisposable
    {
        private static readonly Lazy<Portal> SharedPortal = new Lazy<Portal>(() =>
        {
            var portal = new Portal(FreePort.Next());
            portal.Start();
            return portal;
        });

        private static readonly string HostDll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "../../../../../stubs/AndroidHost/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/AndroidHost.dll"));

        public readonly string Data = Path.Combine(Path.GetTempPath(), "dornelio-" + Guid.NewGuid().ToString("N"));
        public readonly Guid Credential = Guid.NewGuid();

        /// <summary>Starts the app with the commands typed, then lets it end; returns all it printed.</summary>
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{HostDll}\" --data \"{Data}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["DORNELIO_PORTAL_URL"] = $"http://127.0.0.1:{SharedPortal.Value.Port}/";
            using (var host = Process.Start(start))
            {
                foreach (var command in commands)
                {
                    host.StandardInput.WriteLine(command);
                }
                host.StandardInput.Close();
                var output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(60000), "host did not end");
                Assert.DoesNotContain("FATAL EXCEPTION", output);
                return output;
            }
        }

        /// <summary>The text of the screen printed for the n-th "screen" command (from the end when negative).</summary>
        public static string Screen(string output, int n = -1)
        {
            var screens = Screens(output);
            return screens[n < 0 ? screens.Length + n : n];
        }

        public static string[] Screens(string output) => output.Split("> screen\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

        /// <summary>Registers this phone's credential with the portal through the app, from a link.</summary>
        public string Register() => Run($"launch paxtonkey://register?{Credential}", "tap submitbutton", "wait 2000", "tap closebutton", "wait 300");

        public void Dispose()
        {
            if (Directory.Exists(Data))
            {
                Directory.Delete(Data, true);
            }
        }
    }
}
