/*
 * Tests two helpers. LaunchService is checked by building a host whose discovery behavior carries
 * an empty SiLA parameter block and a SkanItAutoDiscovery block, then reading what was filled in.
 * GetLocalIP is checked against IPv4 addresses recomputed from the machine's live interfaces.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml.Linq;
using Brimerel.DRARIVEL.AI.AIEngine;
using Brimerel.DRARIVEL.AI.AIServices;
using Xunit;

namespace Brimerel.DRARIVEL.AI.AIServer.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void LaunchServiceFillsSilaParametersFromSkanItElement()
        {
            var service = new ReaderAIService(new AIReaderEngine("AiServer", new Version(2, 0)), "log.txt");
            using (var host = new ServiceHost(service, new Uri("http://localhost:8734/AIServer")))
            {
                var sila = XElement.Parse("<SiLA_deviceParameters><URI /><InterfaceVersion /><Manufacturer /><DeviceName />"
                    + "<DeviceSerialNumber /><DeviceFirmwareVersion /></SiLA_deviceParameters>");
                var discovery = new EndpointDiscoveryBehavior();
                discovery.Extensions.Add(sila);
                discovery.Extensions.Add(XElement.Parse("<SkanItAutoDiscovery><Manufacturer>Meldenia</Manufacturer><Name>DRARIVEL</Name>"
                    + "<Serial>42</Serial><Version>3.1</Version></SkanItAutoDiscovery>"));
                // The empty relative address puts the endpoint at the base address, and the
                // discovery behavior carries both blocks to LaunchService.
                host.AddServiceEndpoint(typeof(IAIService), new BasicHttpBinding(), "").EndpointBehaviors.Add(discovery);

                Helpers.LaunchService(host, service);

                // The expected values follow the SiLA element order: the base address with ?wsdl
                // appended, a fixed interface version, then manufacturer, name, serial and version
                // copied from the SkanItAutoDiscovery block.
                Assert.Equal(new[] { "http://localhost:8734/AIServer?wsdl", "1.3.8", "Meldenia", "DRARIVEL", "42", "3.1" },
                    sila.Elements().Select(x => x.Value));
            }
        }

        [Fact]
        public void GetLocalIPIsEmptyOrAnAddressOnAGatewaysSubnet()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(x => x.OperationalStatus == OperationalStatus.Up);
            var subnets = interfaces.SelectMany(x => x.GetIPProperties().GatewayAddresses)
                .Select(x => x.Address.ToString()).Select(x => x.Remove(x.LastIndexOf('.')));
            // The candidates are IPv4 unicast addresses that share a gateway's prefix, such as
            // 10.0.0.7.
            var expected = interfaces.SelectMany(x => x.GetIPProperties().UnicastAddresses).Select(x => x.Address)
                .Where(x => x.AddressFamily == AddressFamily.InterNetwork).Select(x => x.ToString())
                .Where(x => subnets.Contains(x.Remove(x.LastIndexOf('.')))).ToList();

            var ip = Helpers.GetLocalIP();

            // If no address matches, the helper must return an empty string.
            if (expected.Count == 0) Assert.Empty(ip);
            else Assert.Contains(ip, expected);
        }
    }
}
