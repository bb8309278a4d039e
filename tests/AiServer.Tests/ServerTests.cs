/*
 * End-to-end tests that run the copied server under Mono, both in console mode and as a
 * mono-service daemon. They check its reply, its log, its shutdown on SIGTERM, and its exit with a
 * logged error when its port is taken or its config is broken. Each test uses its own ServerCopy
 * and edits settings before Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brimerel.DRARIVEL.AI.AIServices;
using Xunit;

namespace Brimerel.DRARIVEL.AI.AIServer.Tests
{
    public class ServerTests
    {
        [Fact]
        public void ConsoleServerAnswersWithItsAddressNameAndVersion()
        {
            var server = new ServerCopy();
            using (var process = server.Start("mono", "AiServer.exe"))
            {
                try
                {
                    string line;
                    // Skips startup output until the running line appears. At end of stream, line
                    // is null and the next assert fails.
                    while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Running AI Server on")) { }
                    Assert.Equal("Running AI Server on " + server.BaseAddress, line);

                    var identification = server.Call();
                    Assert.Equal(server.BaseAddress, identification.ServerURI);
                    Assert.Equal("AiServer", identification.ProgramName);
                    // The expected version is that of the assembly holding Helpers.
                    Assert.Equal(typeof(Helpers).Assembly.GetName().Version.ToString(), identification.ProgramVersion);
                    // The log must appear at the path that ServerCopy put in the config.
                    Assert.Contains("GetDeviceIdentification", File.ReadAllText(server.LogPath));
                }
                finally
                {
                    if (!process.HasExited) process.Kill();
                }
            }
        }

        [Fact]
        public void ServiceModeServesUntilSigterm()
        {
            var server = new ServerCopy();
            server.Setting("consoleApp").SetAttributeValue("value", "false");
            var lockFile = Path.Combine(server.Dir, "AiServer.lock");
            // Without --no-daemon the launcher exits once the service has started, so this waits
            // only for the launcher. The lock file records the daemon's pid.
            server.Start("mono-service", "-l:" + lockFile + " AiServer.exe").WaitForExit();

            string pid;
            try
            {
                DeviceIdentification identification = null;
                // Retries every 500 ms while the service comes up. The filter stops catching at
                // the 60th retry, so a server still silent after about 30 s fails the test.
                for (var tries = 0; identification == null; tries++)
                {
                    try { identification = server.Call(); }
                    catch (Exception) when (tries < 60) { Thread.Sleep(500); }
                }
                Assert.Equal(server.BaseAddress, identification.ServerURI);
            }
            finally
            {
                // Runs even when the assert fails, so the daemon still gets SIGTERM.
                pid = File.ReadAllText(lockFile).Trim();
                Process.Start("kill", "-TERM " + pid).WaitForExit();
            }
            // Polls /proc for up to 40 × 250 ms = 10 s until the process is gone.
            for (var tries = 0; tries < 40 && Directory.Exists("/proc/" + pid); tries++) Thread.Sleep(250);
            Assert.False(Directory.Exists("/proc/" + pid));
        }

        [Fact]
        public void ServiceModeEndsWithTheErrorInTheLogWhenItsPortIsTaken()
        {
            var server = new ServerCopy();
            server.Setting("consoleApp").SetAttributeValue("value", "false");
            // Holding the port on every interface makes the server's bind fail.
            var listener = new TcpListener(IPAddress.Any, server.Port);
            listener.Start();
            // --no-daemon keeps the service in the foreground so that its exit can be awaited.
            using (var process = server.Start("mono-service", "--no-daemon -l:" + Path.Combine(server.Dir, "AiServer.lock") + " AiServer.exe"))
            {
                try
                {
                    Assert.True(process.WaitForExit(30000));
                    Assert.Contains("address already in use", File.ReadAllText(server.LogPath), StringComparison.OrdinalIgnoreCase);
                }
                finally
                {
                    listener.Stop();
                    if (!process.HasExited) process.Kill();
                }
            }
        }

        [Fact]
        public void ConfigErrorsEndTheServerAndStandInTheLog()
        {
            // Each edit breaks one part of the config and is paired with the message the server
            // must print and log.
            var cases = new (Action<ServerCopy> Edit, string Message)[]
            {
                (s => s.Setting("consoleApp").Remove(), "Missing \"consoleApp\" element"),
                (s => s.Setting("statusEventTimer").Remove(), "Missing \"statusEventTimer\" element"),
                (s => s.Setting("aiDevice").Remove(), "Missing \"aiDevice\" element"),
                (s => s.Config.Root.Element("applicationSettings").Remove(), "Missing applicationSettings-section"),
                (s => s.Setting("aiType").SetAttributeValue("value", "washer"), "invalid content in aiType element"),
            };
            foreach (var c in cases)
            {
                // A fresh copy for each case keeps one edit from carrying into the next.
                var server = new ServerCopy();
                c.Edit(server);
                using (var process = server.Start("mono", "AiServer.exe"))
                {
                    var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    Assert.True(process.WaitForExit(30000));
                    Assert.Contains(c.Message, output);
                    Assert.Contains(c.Message, File.ReadAllText(server.LogPath));
                }
            }
        }
    }
}
