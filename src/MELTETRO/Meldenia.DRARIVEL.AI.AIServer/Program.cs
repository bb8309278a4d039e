using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Discovery;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Brimerel.DRARIVEL.AI.AIEngine;
using Brimerel.DRARIVEL.AI.AIServices;

namespace Brimerel.DRARIVEL.AI.AIServer
{
    public static class Helpers
    {
        public static void LaunchService(ServiceHost host, BaseAIService service)
        {
            if (host.BaseAddresses.Count > 0)
            {
                service.SetServerURI(host.BaseAddresses[0].AbsoluteUri);
            }

            foreach (var behaviors in host.Description.Endpoints.Select(x => x.EndpointBehaviors).ToList())
            {
                var behavior = behaviors.Where(x => x is EndpointDiscoveryBehavior).FirstOrDefault();

                if (behavior != null)
                {
                    var discoveryBehavior = behavior as EndpointDiscoveryBehavior;

                    // Get the SiLA element
                    var silaElement = discoveryBehavior.Extensions.Where(x => x.Name == "SiLA_deviceParameters").FirstOrDefault();
                    if (silaElement == null) break;

                    // Modify sila element
                    silaElement.SetElementValue("URI", host.BaseAddresses[0].AbsoluteUri + "?wsdl");
                    silaElement.SetElementValue("InterfaceVersion", "1.3.8");

                    // Get the SkanIt element (containing Device information)
                    var skanItElement = discoveryBehavior.Extensions.Where(x => x.Name == "SkanItAutoDiscovery").First();
                    if (skanItElement == null) break;

                        // Modify SiLA element
                        silaElement.SetElementValue("Manufacturer", skanItElement.Element("Manufacturer").Value);
                    silaElement.SetElementValue("DeviceName", skanItElement.Element("Name").Value);
                    silaElement.SetElementValue("DeviceSerialNumber", skanItElement.Element("Serial").Value);
                    silaElement.SetElementValue("DeviceFirmwareVersion", skanItElement.Element("Version").Value);

                    // Done
                    break;
                }
            }
        }

        public static string GetLocalIP()
        {
            string iPv4 = "?";


            foreach (NetworkInterface netif in NetworkInterface.GetAllNetworkInterfaces())
            {
                var gateways = from nics in NetworkInterface.GetAllNetworkInterfaces()
                               from props in nics.GetIPProperties().GatewayAddresses
                               where nics.OperationalStatus == OperationalStatus.Up && props.Address.AddressFamily == AddressFamily.InterNetwork
                               select props.Address.ToString();

                if (gateways.FirstOrDefault() != null)
                {
                    // Found gateway

                    foreach (UnicastIPAddressInformation ip in netif.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.ToString().Contains(gateways.First().Remove(gateways.First().LastIndexOf("."))) && iPv4 == "?")
                        {
                            iPv4 = ip.Address.ToString();
                            return iPv4;
                        }
                    }
                }

            }

            return String.Empty;
        }
    }

    static class Program
    {
        static string logPath = String.Empty;
        static string programDataPath = String.Empty;
        static string configFile = String.Empty;
        static string configFilePath = String.Empty;
        static string buildConfig = String.Empty;

        static void Main()
        {
            bool consoleMode = false;

            BaseAIService aiService = null;

            // Get the version of the AiServer from AssemblyInfo file
            Version programVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string programDir = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
            string programName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

            //SKANIT_COMMON APPDATA folder section name from config file
            NameValueCollection loggingPath = ConfigurationManager.GetSection("version") as NameValueCollection;

            // Log file path
            string logBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), loggingPath["path"]) + String.Format(@"\Logs\{0}\", programDir);

            configFile = "AiServer.exe.config";
            configFilePath = Path.Combine(Directory.GetCurrentDirectory(), configFile);
            buildConfig = "Release";
#if DEBUG
            buildConfig = "Debug";
#endif
            // Log file path
            if (loggingPath.AllKeys.Contains("logPath"))
            {
                logPath = loggingPath["logPath"];
            }
            else if (loggingPath.AllKeys.Contains("logFile"))
            {
                logPath = logBasePath + loggingPath["logFile"];
            }
            else
            {
                logPath = logBasePath + "AIServer_Log.txt";
            }

            // Write header
            Console.WriteLine(GetHeader());

            new ApplicationExceptionHandler(logPath);

            // config file Application settings section name 
            NameValueCollection appSettings = ConfigurationManager.GetSection("applicationSettings") as NameValueCollection;

            if (appSettings != null)
            {
                // Write paths
                string paths = "  Log file:\t" + logPath + "\n" + "  Config file:\t" + configFilePath;
                Console.WriteLine("\nFile locations:\n" + paths);

                Console.WriteLine("\nConfiguration:");
                String aiType = String.Empty;
                String consoleCommand = String.Empty;
                String aiDevice = String.Empty;
                String statusEventTimer = String.Empty;

                // Get the Ai engine type to use
                if (appSettings.AllKeys.Contains("aiType"))
                {
                    aiType = appSettings["aiType"].ToLower();
                    Console.WriteLine("   aiType:\t\t" + aiType);
                }
                else { aiType = "reader"; } // As default, use the reader engine

                // Helper element what application start mode
                if (appSettings.AllKeys.Contains("consoleApp"))
                {
                    consoleCommand = appSettings["consoleApp"].ToLower();
                    consoleMode = Convert.ToBoolean(consoleCommand);
                    Console.WriteLine("   consoleApp:\t\t" + consoleCommand);
                }
                else
                {
                    throw new ApplicationException(
                    String.Format("Error parsing {0}: Missing \"consoleApp\" element in the applicationSettings-section", configFile));
                }

                // Helper element what application start mode
                if (appSettings.AllKeys.Contains("statusEventTimer"))
                {
                    statusEventTimer = appSettings["statusEventTimer"].ToLower();
                    Console.WriteLine("   statusEventTimer:\t" + statusEventTimer);
                }
                else
                {
                    throw new ApplicationException(
                   String.Format("Error parsing {0}: Missing \"statusEventTimer\" element in the applicationSettings-section", configFile));
                }

                // Helper element what application start mode
                if (appSettings.AllKeys.Contains("aiDevice"))
                {
                    aiDevice = appSettings["aiDevice"].ToUpper();
                    Console.WriteLine("   aiDevice:\t\t" + aiDevice);
                }
                else
                {
                    throw new ApplicationException(
                                 String.Format("Error parsing {0}: Missing \"aiDevice\" element in the applicationSettings-section", configFile));
                }

                Console.WriteLine(String.Empty);

                var names = new object[] { programName, programVersion };
                if (aiType == "reader")
                    aiService = new ReaderAIService(Activator.CreateInstance(Assembly.Load("AIDrarivelEngine").GetType("Brimerel.DRARIVEL.AI.AIEngine.AIReaderEngine"), names) as IAIEngine, logPath);
                else
                    throw new ApplicationException(
                    String.Format("Error parsing {0}: invalid content in aiType element", configFile));
            }
            else
            {
                throw new ApplicationException(
                    String.Format("Error parsing {0}: Missing applicationSettings-section", configFile));
            }


            // If console mode is set in code or in config (consoleCommand parameter)
            if (consoleMode == false)
            {
                // Service Background mode
                ServiceBase.Run(new ServiceBase[] { new AIServer(aiService) });
            }
            else
            {
                // run server in Console mode

                // Service host is using a service contract interface, which is exposed on the URI
                // defined by host Base Addresses element in the Config file
                // "?wsdl" must match the mex endpoint address in the config file
                using (var aiServiceHost = new ServiceHost(aiService))
                {
                    // Define the service endpoint to be used to access the Automation Interface
                    Helpers.LaunchService(aiServiceHost, aiService);

                    // Open the service
                    aiServiceHost.Open();

                    // Tell to user what the service is running
                    if (aiServiceHost.BaseAddresses.Count() == 1)
                    {
                        Console.WriteLine("Found 1 host address.");
                    }
                    else if (aiServiceHost.BaseAddresses.Count() > 1)
                    {
                        Console.WriteLine("Found {0} host addresses. Using the first.", aiServiceHost.BaseAddresses.Count());
                    }
                    else
                    {
                        Console.WriteLine("No address defined in the configuration file.");
                    }
                    Console.WriteLine("Running AI Server on {0}", aiServiceHost.BaseAddresses[0]);

                    Console.WriteLine("Started initializing AI Server...");

                    // Go to sleep
                    Thread.Sleep(2000);

                    Console.WriteLine("Server ready. Now searching for devices...");

                    // Keep the service open to let the tasks be run
                    while (true)
                    {
                        Console.WriteLine("Press CTRL+C to exit AI Server.");
                        Console.ReadLine();
                    }
                }
            }
        }

        static string GetHeader()
        {
            var version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

            return "\n\t\t     SkanIt Software \n\t\tAutomation Interface v2.0\n\t\t    (build " + version + ")" +
             "\n\t\t\t " + buildConfig + "\n";
        }
    }
}
