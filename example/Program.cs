using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MyLib2018;

namespace Example
{
    /// <summary>
    /// Does the settings window's part against a running device stand-in: finds the modules, reads
    /// the first one's settings, changes its NAME and IP, writes them and prints what is read back.
    /// </summary>
    public class Program
    {
        // The settings as the window's fields would hold them.
        private static Dictionary<string, string> settings = new Dictionary<string, string>();

        /// <summary>
        /// A value handed in is stored and printed; a call with null only asks. Asking with null
        /// for a key never stored throws KeyNotFoundException, so the write depends on the earlier
        /// read having filled the table.
        /// </summary>
        private static CNetMomitor2.SetGetDelegate Setting(string key)
        {
            return val =>
            {
                if (val != null)
                {
                    settings[key] = val;
                    Console.WriteLine("  " + key + " = " + val);
                }
                return settings[key];
            };
        }

        /// <summary>
        /// Polls up to 150 times at 100 ms, so it gives up after about 15 s. It returns silently
        /// either way, so the caller cannot tell a timeout from success.
        /// </summary>
        private static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
                Thread.Sleep(100);
        }

        public static void Main(string[] args)
        {
            CNetMomitor2._radioIP = "127.0.0.1";
            CReadNetCard.GetNetworkInterfaceMessage();
            foreach (NetCardInfo nci in CReadNetCard._nciList)
                Console.WriteLine("Adapter " + nci.adapter.Description + " " + nci.adapter.GetPhysicalAddress + " " + string.Join(",", nci.IPv4List));
            // A 6-byte MAC prints as 12 hex digits, which skips adapters without one. First throws
            // InvalidOperationException when no adapter qualifies.
            CNetMomitor2.csni.Description = CReadNetCard._nciList.First(nci => nci.adapter.GetPhysicalAddress.Length == 12).adapter.Description;

            CNetMomitor2.ShowdgvDeviceList = mac => Console.WriteLine("Found " + mac + " " + CNetMomitor2._dicCDviceInfo[mac].DeviceName);
            CNetMomitor2.DisplayMsg = msg => { };
            CNetMomitor2.ShowMessage = msg => Console.WriteLine(msg);
            CNetMomitor2.controlsEnable = flag => { };
            CNetMomitor2.ResetControls = flag => { };
            CNetMomitor2.SetGetDHCP = Setting("DHCP");
            CNetMomitor2.SetGetGateWay = Setting("GATEWAY");
            CNetMomitor2.SetGetMask = Setting("MASK");
            CNetMomitor2.SetGetIP = Setting("IP");
            // The key is rebuilt on every call from the current pingIpIndex, so indexes 0 to 4
            // land in PINGIP1 to PINGIP5.
            CNetMomitor2.SetGetPingIP = val => Setting("PINGIP" + (CNetMomitor2.pingIpIndex + 1))(val);
            CNetMomitor2.SetGetPingStat = Setting("PINGSTAT");
            CNetMomitor2.SetGetName = Setting("NAME");
            CNetMomitor2.SetGetPowRstSet = Setting("POWRSTSET");
            CNetMomitor2.SetGetPingParam = Setting("PINGPARAM");
            CNetMomitor2.SetGetTime = Setting("TIME");
            CNetMomitor2.CreateRecThread();

            CNetMomitor2.RadioAT();
            // Discovery replies arrive on the receive thread; the one-second pause gives every
            // module time to answer before the list is checked.
            Thread.Sleep(1000);
            if (CNetMomitor2._dicCDviceInfo.Count == 0)
            {
                Console.WriteLine("No module answered; start the device stand-in first.");
                return;
            }
            // This is the first key in the dictionary's enumeration order, not necessarily the
            // first module to answer.
            CNetMomitor2._currSelectMac = CNetMomitor2._dicCDviceInfo.Keys.First();

            Console.WriteLine("Reading " + CNetMomitor2._currSelectMac);
            // A read started at DHCP goes on through the other settings, and timeRead reaches
            // TimeReadOUT when the chain is done.
            CNetMomitor2.SendGetCmd(CNetMomitor2._currSelectMac, CNetMomitor2._radioIP, "AT+DHCP=?\r\n", enExeStatus.GETDHCPASK);
            Wait(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT);
            CNetMomitor2.ClearTimeRead();

            // These entries are what the NAME and IP delegates return when the write asks them for
            // a value with null.
            settings["NAME"] = "Renamed";
            settings["IP"] = "192.168.1.150";
            Console.WriteLine("Writing NAME and IP; read back:");
            // The write also starts at DHCP and walks every setting, reading each from its
            // delegate. The read-back then prints the values the module now holds.
            CNetMomitor2.SendSetCmd(CNetMomitor2._currSelectMac, CNetMomitor2._radioIP, enExeStatus.SETDHCPASK, "DHCP", CNetMomitor2.SetGetDHCP);
            Wait(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT);
        }
    }
}
