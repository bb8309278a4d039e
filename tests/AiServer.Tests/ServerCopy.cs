/*
 * Test fixture that copies the built server binaries into a fresh temp folder. It points the
 * shipped config at a free port and at a log file inside that folder, then starts the program and
 * calls it over HTTP. The constructor edits only the in-memory Config, and Start writes it out, so
 * Setting edits must be made before Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using Brimerel.DRARIVEL.AI.AIServices;

namespace Brimerel.DRARIVEL.AI.AIServer.Tests
{
    // A copy of the built AiServer output in a temp folder, with its shipped config on a free port.
    public class ServerCopy
    {
        /// <summary>
        /// A GUID per instance keeps concurrent copies apart.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "aiserver-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public readonly XDocument Config;

        public ServerCopy()
        {
            Directory.CreateDirectory(Dir);
            foreach (var name in new[] { "AiServer.exe", "AIDrarivelEngine.dll", "AIServices.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Dir, name));
            // Port 0 makes the OS pick a free port, which is read back and released so the server
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Config = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AiServer.exe.config"));
            // Single throws unless the config has exactly one base address entry.
            Config.Descendants("baseAddresses").Elements("add").Single().SetAttributeValue("baseAddress", BaseAddress);
            Config.Root.Element("version").Add(new XElement("add", new XAttribute("key", "logPath"), new XAttribute("value", LogPath)));
        }

        public string BaseAddress => "http://localhost:" + Port + "/AIServer";

        public string LogPath => Path.Combine(Dir, "AIServer_Log.txt");

        /// <summary>
        /// Returns the live element, so edits land in Config. It throws if the key is absent or
        /// repeated.
        /// </summary>
        public XElement Setting(string key) =>
            Config.Root.Element("applicationSettings").Elements("add").Single(x => (string)x.Attribute("key") == key);

        // Starts the program in the copy with stdin kept open and output read.
        public Process Start(string fileName, string arguments)
        {
            Config.Save(Path.Combine(Dir, "AiServer.exe.config"));
            var info = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        public DeviceIdentification Call()
        {
            var factory = new ChannelFactory<IAIService>(new BasicHttpBinding(), BaseAddress);
            try { return factory.CreateChannel().GetDeviceIdentification(); }
            finally { factory.Abort(); }
        }
    }
}
