using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Stubs;
using Xunit;

namespace MyLib2018.Tests
{
    /// <summary>
    /// CNetMomitor2 against the device stand-in on 127.0.0.1, with the delegates assigned as the
    /// settings window assigns them.
    /// </summary>
    [Collection("CNetMomitor2")]
    public class DeviceTests : IDisposable
    {
        private const string Mac1 = "AA:BB:CC:DD:EE:01";
        private const string Mac2 = "AA:BB:CC:DD:EE:02";
        /// <summary>
        /// These are the settings a full read started at DHCP should hand over. LINKSTAT, STACH and
        /// the time-switch keys come only from single queries.
        /// </summary>
        private static readonly string[] ReadKeys = { "DHCP", "GATEWAY", "MASK", "IP", "PINGIP1", "PINGIP2", "PINGIP3", "PINGIP4", "PINGIP5", "PINGSTAT", "NAME", "POWRSTSET", "PINGPARAM", "TIME" };

        private readonly DeviceStub stub = new DeviceStub(Mac1, "Module1", Mac2, "Module2");
        // What each SetGet delegate was handed, and what it gives when asked for a value to write.
        private readonly ConcurrentDictionary<string, string> got = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Keys missing here make the delegate return null when the library asks for a value to
        /// write.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> toWrite = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// These collections are filled from library callbacks while the test thread polls them,
        /// hence the concurrent types.
        /// </summary>
        private readonly ConcurrentQueue<int> pingIpIndexes = new ConcurrentQueue<int>();
        private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> displayed = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<string> listed = new ConcurrentQueue<string>();

        public DeviceTests()
        {
            stub.Start();
            CNetMomitor2._radioIP = "127.0.0.1";
            CNetMomitor2._currSelectMac = Mac1;
            // A TimeReadOUT left over from an earlier test would otherwise satisfy the next test's
            // wait at once.
            CNetMomitor2.timeRead = TimeReadState.GetSetState;
            CNetMomitor2.ClearDicCDviceInfo();
            CNetMomitor2.ShowdgvDeviceList = mac => listed.Enqueue(mac);
            CNetMomitor2.DisplayMsg = msg => displayed.Enqueue(msg);
            CNetMomitor2.ShowMessage = msg => messages.Enqueue(msg);
            CNetMomitor2.controlsEnable = flag => { };
            CNetMomitor2.ResetControls = flag => { };
            CNetMomitor2.SetGetDHCP = Setting("DHCP");
            CNetMomitor2.SetGetGateWay = Setting("GATEWAY");
            CNetMomitor2.SetGetMask = Setting("MASK");
            CNetMomitor2.SetGetIP = Setting("IP");
            // The index is recorded only for values handed in, so the queue shows the order in
            // which the five ping addresses arrived.
            CNetMomitor2.SetGetPingIP = val =>
            {
                if (val != null)
                    pingIpIndexes.Enqueue(CNetMomitor2.pingIpIndex);
                return Setting("PINGIP" + (CNetMomitor2.pingIpIndex + 1))(val);
            };
            CNetMomitor2.SetGetPingStat = Setting("PINGSTAT");
            CNetMomitor2.SetGetName = Setting("NAME");
            CNetMomitor2.SetGetPowRstSet = Setting("POWRSTSET");
            CNetMomitor2.SetGetPingParam = Setting("PINGPARAM");
            CNetMomitor2.SetGetTime = Setting("TIME");
            CNetMomitor2.SetGetLinkStat = Setting("LINKSTAT");
            CNetMomitor2.SetGetStaCh = Setting("STACH");
            CNetMomitor2.GetTimeSW = Setting("TIMESW");
            CNetMomitor2.GetTimeSW2 = Setting("TIMESW2");
            // The delegates are assigned first so that the first reply the receive thread handles
            // finds every one set.
            CNetMomitor2.CreateRecThread();
        }

        public void Dispose()
        {
            stub.Stop();
        }

        private CNetMomitor2.SetGetDelegate Setting(string key)
        {
            return val =>
            {
                if (val != null)
                    got[key] = val;
                string value;
                toWrite.TryGetValue(key, out value);
                return value;
            };
        }

        /// <summary>
        /// Polls every 20 ms and checks once more after the deadline, so a condition met at the
        /// last moment still counts. It returns false on timeout, making Assert.True fail instead
        /// of hanging.
        /// </summary>
        private static bool WaitFor(Func<bool> done, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(20);
            return done();
        }

        [Fact]
        public void RadioATFindsEveryModuleAndClearEmptiesTheList()
        {
            CNetMomitor2.RadioAT();

            Assert.True(WaitFor(() => listed.Count == 2));
            // Replies can arrive in either order, so the MACs are sorted before comparing.
            Assert.Equal(new[] { Mac1, Mac2 }, listed.OrderBy(mac => mac));
            foreach (string mac in new[] { Mac1, Mac2 })
            {
                CDeviceInfo devInfo = CNetMomitor2._dicCDviceInfo[mac];
                Assert.Equal(mac, devInfo.MAC);
                Assert.Equal("127.0.0.1", devInfo.IP);
                Assert.Equal(stub.Modules[mac]["NAME"], devInfo.DeviceName);
                // Discovery is expected to fill linkStat from the module's PINGSTAT value, which
                // is "1" at the start.
                Assert.Equal(stub.Modules[mac]["PINGSTAT"], devInfo.linkStat);
            }

            CNetMomitor2.ClearDicCDviceInfo();
            Assert.Empty(CNetMomitor2._dicCDviceInfo);
        }

        [Fact]
        public void ReadingHandsEverySettingToItsDelegate()
        {
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+DHCP=?\r\n", enExeStatus.GETDHCPASK);

            Assert.True(WaitFor(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT));
            foreach (string key in ReadKeys)
                Assert.Equal(stub.Modules[Mac1][key], got[key]);
            // Index n stands for PINGIPn+1, so five addresses arrive as 0 through 4.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, pingIpIndexes);
        }

        [Fact]
        public void ReadingStopsAfterPingStatWhileATimeReadIsPending()
        {
            // With a time read pending, the chain is expected to stop after PINGSTAT: exeStatus
            // stays on its query and NAME never arrives.
            CNetMomitor2.timeRead = TimeReadState.TimeReadEn;
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+DHCP=?\r\n", enExeStatus.GETDHCPASK);

            Assert.True(WaitFor(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT));
            Assert.Equal(stub.Modules[Mac1]["PINGSTAT"], got["PINGSTAT"]);
            Assert.Equal(enExeStatus.GETPINGSTATASK, CNetMomitor2.exeStatus);
            Assert.False(got.ContainsKey("NAME"));
        }

        [Fact]
        public void WritingSendsEveryValueAndReadsThemBack()
        {
            string[] written = ReadKeys.Where(key => key != "PINGSTAT").ToArray();
            foreach (string key in written)
                toWrite[key] = "new" + key;

            CNetMomitor2.SendSetCmd(Mac1, "127.0.0.1", enExeStatus.SETDHCPASK, "DHCP", CNetMomitor2.SetGetDHCP);

            // A write followed by a full read-back gets 15 s instead of the default 10.
            Assert.True(WaitFor(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT, 15000));
            // This is the text ShowMessage receives once the write has finished.
            Assert.Contains("参数写入完成！", messages);
            foreach (string key in written)
            {
                Assert.Equal(toWrite[key], stub.Modules[Mac1][key]);
                Assert.Equal(toWrite[key], got[key]);
            }
        }

        [Fact]
        public void UndecodableAndShortPacketsAreDropped()
        {
            // In this state a lone OK reply gives the success message, so every packet the library
            // accepted would add one.
            CNetMomitor2.exeStatus = enExeStatus.MANUALSENDASK;
            byte[] reply = Encoding.UTF8.GetBytes("<" + Mac1 + ">,OK\r\n");
            // A trailing 0xFF is never valid UTF-8, so MyConvert returns null and the packet must
            // be dropped.
            byte[] undecodable = reply.Concat(new byte[] { 0xFF }).ToArray();
            byte[] shortPacket = Encoding.UTF8.GetBytes("<AA>,OK\r\n");
            // The packets reach the library's own socket through loopback on whatever port it
            // bound.
            IPEndPoint library = new IPEndPoint(IPAddress.Loopback, ((IPEndPoint)CNetMomitor2.udp.Client.LocalEndPoint).Port);
            using (UdpClient module = new UdpClient())
            {
                foreach (byte[] packet in new[] { undecodable, shortPacket, reply })
                    module.Send(packet, packet.Length, library);
            }

            Assert.True(WaitFor(() => messages.Count > 0));
            // The pause lets any message caused by the bad packets arrive before the list is
            // checked for exactly one.
            Thread.Sleep(200);
            Assert.Equal(new[] { "操作成功！" }, messages);
        }

        [Fact]
        public void ReceivingGoesOnAfterADelegateThrows()
        {
            // The reply should still reach DisplayMsg, and a later ReadTimeSw should still be
            // answered, showing the receive loop survived the exception.
            CNetMomitor2.SetGetLinkStat = val => { throw new InvalidOperationException("window closed"); };
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+PINGSTAT=?\r\n", enExeStatus.GETLINKSTATASK);
            Assert.True(WaitFor(() => displayed.Any(msg => msg.Contains("+PINGSTAT:"))));

            CNetMomitor2.ReadTimeSw();
            Assert.True(WaitFor(() => got.ContainsKey("TIMESW")));
        }

        [Fact]
        public void StringValIsTheTextAfterTheColonUpToTheReturn()
        {
            Assert.Equal("Module1", CNetMomitor2.GetStringVal("<" + Mac1 + ">,+NAME:Module1\r\n"));
            Assert.Equal("Module1", CNetMomitor2.GetStringVal("<" + Mac1 + ">,+NAME:Module1"));
            // Without a colon the result is empty; with one, it is the text after the colon up to
            // the return, or up to the end.
            Assert.Equal("", CNetMomitor2.GetStringVal("<" + Mac1 + ">,OK\r\n"));
        }

        [Fact]
        public void AnswerWithoutTheAwaitedKeyLeavesTheDelegateUncalled()
        {
            CNetMomitor2.exeStatus = enExeStatus.GETLINKSTATASK;
            // The reply is fed in directly with no socket; it carries +NAME while LINKSTAT is
            // awaited, so nothing may be handed on.
            CNetMomitor2.ProssData(Mac1, "127.0.0.1", "<" + Mac1 + ">,+NAME:Module1\r\n");

            Assert.False(got.ContainsKey("LINKSTAT"));
        }

        [Fact]
        public void ReadTimeSwHandsTheTimeSwitchToItsDelegate()
        {
            CNetMomitor2.ReadTimeSw();
            Assert.True(WaitFor(() => got.ContainsKey("TIMESW")));
            CNetMomitor2.ReadTimeSw("x");
            Assert.True(WaitFor(() => got.ContainsKey("TIMESW2")));

            Assert.Equal(stub.Modules[Mac1]["TIMESW"], got["TIMESW"]);
            Assert.Equal(stub.Modules[Mac1]["TIMESW"], got["TIMESW2"]);
        }

        [Fact]
        public void SingleQueriesHandTheirValueToTheirDelegate()
        {
            // A PINGSTAT query under GETLINKSTATASK hands its answer to the LINKSTAT delegate, and
            // a STACH1 query hands its answer to the STACH delegate.
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+PINGSTAT=?\r\n", enExeStatus.GETLINKSTATASK);
            Assert.True(WaitFor(() => got.ContainsKey("LINKSTAT")));
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+STACH1=?\r\n", enExeStatus.GETSTACHASK);
            // After the STACH answer, timeRead is expected to move to TimeReadEn.
            Assert.True(WaitFor(() => CNetMomitor2.timeRead == TimeReadState.TimeReadEn));

            Assert.Equal(stub.Modules[Mac1]["PINGSTAT"], got["LINKSTAT"]);
            Assert.Equal(stub.Modules[Mac1]["STACH1"], got["STACH"]);
        }

        [Fact]
        public void ManualCommandShowsTheAnswerAndSucceedsOnOkOnly()
        {
            CNetMomitor2.ManualSendAtCmd("AT+NAME=Manual\r\n");
            Assert.True(WaitFor(() => messages.Contains("操作成功！")));
            Assert.Equal("Manual", stub.Modules[Mac1]["NAME"]);
            Assert.Contains(displayed, msg => msg.Trim() == "OK");

            CNetMomitor2.ManualSendAtCmd("AT+NOSUCH=1\r\n");
            Assert.True(WaitFor(() => displayed.Any(msg => msg.Trim() == "ERROR")));
            Thread.Sleep(200);
            Assert.Single(messages);
        }

        [Theory]
        [InlineData("AT+RST\r\n", enExeStatus.RSTASK)]
        [InlineData("AT+WDGRESTART\r\n", enExeStatus.SETWDGRESTARTASK)]
        public void RestartSucceedsAndNoReadFollows(string atCmd, enExeStatus stat)
        {
            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", atCmd, stat);

            Assert.True(WaitFor(() => messages.Contains("操作成功！")));
            Thread.Sleep(300);
            Assert.Equal(stat, CNetMomitor2.exeStatus);
            Assert.Empty(got);
        }

        [Fact]
        public void FactoryDefaultRestoresTheStartingValuesAndReadsThemAgain()
        {
            Dictionary<string, string> starting = new DeviceStub(Mac1, "Module1").Modules[Mac1];
            stub.Modules[Mac1]["NAME"] = "Changed";

            CNetMomitor2.SendGetCmd(Mac1, "127.0.0.1", "AT+DEFAULT\r\n", enExeStatus.DEFAULTASK);

            Assert.True(WaitFor(() => CNetMomitor2.timeRead == TimeReadState.TimeReadOUT));
            Assert.Contains("操作成功！", messages);
            // After the default, the library is expected to read every setting again, so NAME
            // comes back as "Module1".
            foreach (string key in ReadKeys)
                Assert.Equal(starting[key], got[key]);
        }
    }
}
