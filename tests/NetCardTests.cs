/*
 * Runs CReadNetCard and GetLocalMAC against one real adapter of this machine. Before each run, a
 * test writes that adapter's Connection key into Mono's emulated registry. The registry lives in a
 * new temporary folder, and varying PnpInstanceID and MediaSubType shows how the listing
 * classifies the adapter. The tests sit in the CNetMomitor2 collection, so they never run
 * alongside DeviceTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace MyLib2018.Tests
{
    /// <summary>
    /// Mono emulates the registry in a folder; each test writes the Connection key of one real
    /// adapter there.
    /// </summary>
    [Collection("CNetMomitor2")]
    public class NetCardTests
    {
        /// <summary>
        /// The static constructor runs once, before the first test of this class, so every test
        /// here writes into the same fresh folder.
        /// </summary>
        static NetCardTests()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
        }

        /// <summary>
        /// First throws when no adapter has both a 12-digit MAC and an IPv4 address, which fails
        /// every test in the class.
        /// </summary>
        private readonly NetworkInterface ni = NetworkInterface.GetAllNetworkInterfaces().First(n =>
            n.GetPhysicalAddress().ToString().Length == 12
            && n.GetIPProperties().UnicastAddresses.Any(u => u.Address.AddressFamily == AddressFamily.InterNetwork));

        private string[] IPv4()
        {
            return ni.GetIPProperties().UnicastAddresses
                .Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(u => u.Address.ToString()).ToArray();
        }

        private void WriteConnection(string pnpInstanceID, int mediaSubType)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + ni.Id + @"\Connection"))
            {
                key.SetValue("PnpInstanceID", pnpInstanceID);
                key.SetValue("MediaSubType", mediaSubType);
            }
        }

        /// <summary>
        /// The expected type text depends on both values: a PCI or USB ID gives the first text, and
        /// a ROOT ID gives the second with MediaSubType 1 or the third with 2.
        /// </summary>
        [Theory]
        [InlineData(@"PCI\VEN_8086", 0, "物理网卡")]
        [InlineData(@"USB\VID_0BDA", 1, "物理网卡")]
        [InlineData(@"ROOT\NET\0000", 1, "虚拟网卡")]
        [InlineData(@"ROOT\NET\0001", 2, "无线网卡")]
        public void AdapterIsListedWithItsTypeFromTheRegistry(string pnpInstanceID, int mediaSubType, string cardType)
        {
            WriteConnection(pnpInstanceID, mediaSubType);
            CReadNetCard.GetNetworkInterfaceMessage();

            NetCardInfo nci = CReadNetCard._nciList.Single(n => n.adapter.Id == ni.Id);
            Assert.Equal(cardType, nci.fCardType);
            Assert.Equal(ni.Description, nci.adapter.Description);
            Assert.Equal(ni.GetPhysicalAddress().ToString(), nci.adapter.GetPhysicalAddress);
            Assert.Equal(IPv4(), nci.IPv4List);
        }

        [Fact]
        public void PhysicsNetworkCardIPHoldsPciAdaptersOnly()
        {
            WriteConnection(@"PCI\VEN_8086", 0);
            // With a PCI ID, all of the adapter's IPv4 addresses must be listed; with a USB ID,
            // none of them.
            Assert.Empty(IPv4().Except(CReadNetCard.GetPhysicsNetworkCardIP()));

            WriteConnection(@"USB\VID_0BDA", 0);
            Assert.Empty(CReadNetCard.GetPhysicsNetworkCardIP().Intersect(IPv4()));
        }

        [Fact]
        public void LocalMacIsTheSelectedAdaptersAddress()
        {
            // GetLocalMAC finds the adapter by description in the list this call fills.
            CReadNetCard.GetNetworkInterfaceMessage();

            CSimpleNetInfo sni = new CSimpleNetInfo();
            sni.Description = ni.Description;
            // The address bytes are joined as colon-separated hex pairs, and an unknown
            // description gives the all-zero form.
            Assert.Equal(BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':'), CNetMomitor2.GetLocalMAC(sni));

            sni.Description = "no such adapter";
            Assert.Equal("00:00:00:00:00:00", CNetMomitor2.GetLocalMAC(sni));
        }
    }
}
