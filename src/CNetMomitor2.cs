/*
 * Lets a desktop tool find networked modules and read or write their settings with text AT
 * commands over UDP port 5000. Each frame is "<target MAC>,<local MAC>,command". One background
 * thread receives replies and routes each by the shared exeStatus. A send method sets exeStatus
 * just before sending, so each reply handler sends the next query or setting and the chain runs by
 * itself. Values are shown and read through static UI delegates. CReadNetCard._nciList must be
 * filled first, because the local MAC is looked up there.
 */
using CommProtocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;

using System.Data.SqlClient;


using System.Management;

namespace MyLib2018
{
    public class CNetMomitor2
    {
        #region 全局变量
        /// <summary>
        /// Shared between the UI side and the receive thread: PINGSTAT only goes on to NAME while
        /// it holds GetSetState, and ClearTimeRead resets it to that.
        /// </summary>
        public static TimeReadState timeRead = TimeReadState.GetSetState;
        /// <summary>
        /// Pause in milliseconds before each next write in the SET chain, so 250 ms per step.
        /// </summary>
        public static int dlyTimems = 250;
        public static int readDkyTimems = 100;
        /// <summary>
        /// Port 0 lets the OS pick a free local port; the same socket sends queries and receives
        /// replies, so modules answer to this port.
        /// </summary>
        public static UdpClient udp = new UdpClient(0);   //UDP用于检索网络上的模块
        /// <summary>
        /// Target MAC for the write chain, manual commands, TIMESW reads and the re-read after a
        /// write or a default reset.
        /// </summary>
        public static string _currSelectMac = "";
        /// <summary>
        /// Every frame goes to this address on port 5000; the default is the limited broadcast
        /// address.
        /// </summary>
        public static string _radioIP = "255.255.255.255";
        public static Thread _clientRecThread = null;
    #endregion

        /// <summary>
        /// The adapter whose Description picks the MAC sent as the source field of every frame.
        /// </summary>
        public static CSimpleNetInfo csni = new CSimpleNetInfo();
        /// <summary>
        /// Selects how ProssData handles the next reply; send methods set it before sending.
        /// </summary>
        public static enExeStatus exeStatus = enExeStatus.FREE;
        public static enSoftSystemType softSystemType = enSoftSystemType.UpgradeFirmware433Soft;
        /// <summary>
        /// Devices found by the RADIO search, keyed by the 17-character MAC taken from each reply.
        /// </summary>
        public static Dictionary<string, CDeviceInfo> _dicCDviceInfo = new Dictionary<string, CDeviceInfo>();
        public static List<CDeviceInfo> listDevice = new List<CDeviceInfo>();
        
        public static bool extFlag = true;
        public static bool queryOneFlag = false;
        public static CKPParam cKPParamGet =  new CKPParam();
        public static CKPParam cKPParamSet =  new CKPParam();
        public static int readAllTimeSwFlag = 0;
        public static int timeSwCh = 0;
        public static int pingIpIndex = 0;   //< 网络链路序号--ping ip索引

        public static string GetLocalMAC(CSimpleNetInfo sni)
        {
            // Returned unchanged when no listed adapter has the same Description.
            string localMac = "00:00:00:00:00:00";
            
            // Needs CReadNetCard.GetNetworkInterfaceMessage to have filled the list; the first
            // match wins.
            foreach (NetCardInfo info in CReadNetCard._nciList) 
            {
                if (sni.Description == info.adapter.Description)
                {
                    string str = info.adapter.GetPhysicalAddress;
                    // Needs at least 12 hex characters. For example "001122334455" becomes
                    // "00:11:22:33:44:55".
                    localMac = str.Substring(0, 2) + ":" + str.Substring(2, 2) + ":"
                            + str.Substring(4, 2) + ":" + str.Substring(6, 2) + ":" + str.Substring(8, 2) + ":" + str.Substring(10, 2);
                    break;
                }
            }

            return localMac;
        }

        public static void ClearDicCDviceInfo()
        { 
            if (_dicCDviceInfo.Count > 0)
                _dicCDviceInfo.Clear();
        }

        #region 异步关联变量

        public static Showdgv ShowdgvDeviceList = null;
        public static Showdgv DisplayMsg = null;
        public static Showdgv ShowMessage = null;

        //激活显示参数
        public static SetGetDelegate SetGetGateWay   = null;
        public static SetGetDelegate SetGetMask      = null;
        public static SetGetDelegate SetGetIP        = null;
        public static SetGetDelegate SetGetPort      = null;
        public static SetGetDelegate SetGetDHCP      = null;
        public static SetGetDelegate SetGetDynPort   = null;
        public static SetGetDelegate SetGetModel     = null;
        public static SetGetDelegate SetGetDNSEN     = null;
        public static SetGetDelegate SetGetPingIP    = null;
        public static SetGetDelegate SetGetPingStat  = null;
        public static SetGetDelegate SetGetStaCh     = null;
        public static SetGetDelegate SetGetDPort     = null;
        public static SetGetDelegate SetGetGangCon   = null;
        public static SetGetDelegate SetGetKpkeep    = null;
        public static SetGetDelegate SetGetLinkStat  = null;
        public static SetGetDelegate SetGetName      = null;
        public static SetGetDelegate SetGetTcpreg    = null;
        public static SetGetDelegate SetGetUsrreg    = null;
        public static SetGetDelegate GetTimeSW       = null;
        public static SetGetDelegate SetTimeSW       = null;
        public static SetGetDelegate GetTimeSW2      = null;
        public static SetGetDelegate SetTimeSW2      = null;
        public static SetGetDelegate SetGetHeart     = null;
        public static SetGetDelegate SetGetTHearTDT  = null;
        public static SetGetDelegate SetGetTime      = null;
        public static SetGetDelegate SetGetOCMOD     = null;
        public static SetGetDelegate SetGetUART      = null;
        public static SetGetDelegate SetGetUARTMod   = null;
        public static SetGetDelegate SetGetWID        = null;
        public static SetGetDelegate SetGetPingParam  = null;
        public static SetGetDelegate SetGetPowRstSet  = null;
        public static SetGetDelegate SetGetTimeSw     = null;
        public static SetGetDelegate SetGetTimeSw2    = null;
        public static QueryDelegate QueryTimeSw    = null;
        public static QueryDelegate QueryTimeSw2   = null;

        /// <summary>
        /// Receives the MAC of a device, or a line of text to show.
        /// </summary>
        public delegate void Showdgv(string mac);
        public delegate void ControlDelegate(bool flag = false);
        public static ControlDelegate controlsEnable = null;
        public static ControlDelegate ResetControls = null;
        /// <summary>
        /// Called with null it returns the value from the UI for a write; called with a value it
        /// shows the value that was read.
        /// </summary>
        public delegate string SetGetDelegate(string val = null);
        public delegate void QueryDelegate();
        #endregion

        public static void SetTimeRead2En()
        {
            timeRead = TimeReadState.TimeReadOUT;
        }

        /// <summary>
        /// Waits in 10 ms steps only while timeRead holds a state other than GetSetState,
        /// TimeReadEn and TimeReadOUT, then resets it to GetSetState either way.
        /// </summary>
        public static void ClearTimeRead()
        {
            while (timeRead != TimeReadState.GetSetState)
            {
                if (timeRead == TimeReadState.TimeReadEn)
                    break;

                if (timeRead == TimeReadState.TimeReadOUT)
                    break;

                Thread.Sleep(10);
            }

            timeRead = TimeReadState.GetSetState;
        }

        public static void CreateRecThread()
        {
            //开启接受外部信息线程
            if (_clientRecThread == null)
            {
                // Background, so it does not keep the process alive on exit.
                _clientRecThread = new Thread(new ThreadStart(ClientRecThread));
                _clientRecThread.IsBackground = true;
                _clientRecThread.Start();
            }
        }

        /// <summary>
        /// Runs forever on a background thread, which no exception ends; every reply is routed by
        /// the current exeStatus, so a late reply from an earlier step is handled as if it answered
        /// the step now set.
        /// </summary>
        public static void ClientRecThread()
        {
            IPEndPoint anyIpPort = new IPEndPoint(IPAddress.Any, 0);

            while (true)
            {
                try
                {
                    byte[] recData = udp.Receive(ref anyIpPort);
                    string recCmd = MyConvert.ByteArrayToString(recData);

                    // The MAC is read from characters 1 to 17, so shorter replies are dropped. For
                    // "<00:11:22:33:44:55>,..." index 0 is '<' and the MAC follows.
                    if (recCmd == null || recCmd.Length < 18)
                        continue;

                    string mac = recCmd.Substring(1, 17);
                    if (exeStatus == enExeStatus.RADIO)
                    {
                        // A module that answered the search AT is recorded, then asked for its
                        // name. The name reply leads to a PINGSTAT query, and the PINGSTAT reply
                        // fills in the link state.
                        if (recCmd.Contains("OK\r\n"))
                        {
                            AskRadioAT(recCmd,  mac, anyIpPort.Address.ToString());
                            Thread.Sleep(10);
                            GetDeviceName(mac, anyIpPort.Address.ToString());
                        }
                        else if (recCmd.Contains("+NAME:"))
                        {
                            Thread.Sleep(10);
                            AskGetDeviceName(recCmd, mac);
                        }
                        else if (recCmd.Contains("+PINGSTAT:"))
                        {
                            AskGetLinkStat(recCmd, mac);
                        }
                    }
                    else
                    {
                        ProssData(mac, anyIpPort.Address.ToString(),recCmd);
                    }               
                }
                catch (Exception)
                {
                    // A socket error or a failing UI delegate loses this reply only; the loop
                    // keeps receiving.
                }
            }
        }


        public static void ProssData(string mac, string ip, string recCmd)
        {
            // Each case shows the reply and sends the next request. Read chain: DHCP, GATEWAY,
            // MASK, IP, PINGIP1 to 5, PINGSTAT, NAME, POWRSTSET, PINGPARAM, TIME. A reply without
            // its expected tag still moves the chain on.
            switch (exeStatus)
            {
                case enExeStatus.GETDHCPASK:
                    // The first reply of a read chain gets the controls enabled and reset.
                    controlsEnable(true);
                    ResetControls(false);
                    AskGetCmd(recCmd, "+DHCP:", SetGetDHCP);
                    // The read chain answers the MAC and address that sent the reply, not
                    // _currSelectMac.
                    SendGetCmd(mac, ip, "AT+GATEWAY=?\r\n", enExeStatus.GETGATEWAYASK);
                    break;
                case enExeStatus.GETGATEWAYASK:
                    AskGetCmd(recCmd, "+GATEWAY:", SetGetGateWay);
                    SendGetCmd(mac, ip, "AT+MASK=?\r\n", enExeStatus.GETMASKASK);
                    break;
                case enExeStatus.GETMASKASK:
                    AskGetCmd(recCmd, "+MASK:", SetGetMask);
                    SendGetCmd(mac, ip, "AT+IP=?\r\n", enExeStatus.GETIPASK);
                    break;
                case enExeStatus.GETIPASK:
                    AskGetCmd(recCmd, "+IP:", SetGetIP);
                    // Trace: the index is 0 and PINGIP1 is sent. Each reply adds one, so after the
                    // fifth reply it reaches 5 and PINGSTAT is asked instead.
                    pingIpIndex = 0;
                    SendGetCmd(mac, ip, "AT+PINGIP" + (pingIpIndex + 1).ToString() + "=?\r\n", enExeStatus.GETDIPASK);
                    break;
                case enExeStatus.GETDIPASK:
                    AskGetCmd(recCmd, "+PINGIP", SetGetPingIP);
                    pingIpIndex++;
                    if (pingIpIndex < 5)
                        SendGetCmd(mac, ip, "AT+PINGIP" + (pingIpIndex + 1).ToString() + "=?\r\n", enExeStatus.GETDIPASK);
                    else
                    {
                        SendGetCmd(mac, ip, "AT+PINGSTAT=?\r\n", enExeStatus.GETPINGSTATASK);
                    }
                    break;
                case enExeStatus.GETPINGSTATASK:
                     AskGetCmd(recCmd, "+PINGSTAT:", SetGetPingStat);
                     // When a time read is under way, the chain stops here and timeRead is marked
                     // TimeReadOUT.
                     if (timeRead == TimeReadState.GetSetState)
                     {
                         SendGetCmd(mac, ip, "AT+NAME=?\r\n", enExeStatus.GETNAMEASK);
                     }
                     else
                     {
                         timeRead = TimeReadState.TimeReadOUT;  //也可用timeRead进行判断
                     }
                    break;
                case enExeStatus.GETNAMEASK:
                    AskGetCmd(recCmd, "+NAME:", SetGetName);  //特殊情况下没有返回地址也还要继续几下来执行
                    SendGetCmd(mac, ip, "AT+POWRSTSET=?\r\n", enExeStatus.GETPOWRSTSETASK);
                    break;
                case enExeStatus.GETPOWRSTSETASK:
                    AskGetCmd(recCmd, "+POWRSTSET:", SetGetPowRstSet);  //特殊情况下没有返回地址也还要继续几下来执行
                    SendGetCmd(mac, ip, "AT+PINGPARAM=?\r\n", enExeStatus.GETPINGPARAM);
                    break;
                case enExeStatus.GETPINGPARAM:
                    AskGetCmd(recCmd, "+PINGPARAM:", SetGetPingParam);  //特殊情况下没有返回地址也还要继续几下来执行
                    SendGetCmd(mac, ip, "AT+TIME=?\r\n", enExeStatus.GETTIMEASK);
                    break;
                        
                case enExeStatus.GETTIMEASK:
                    AskGetCmd(recCmd, "+TIME:", SetGetTime);
                    // Last step of the read chain; marks timeRead as TimeReadOUT.
                    SetTimeRead2En();
                    break;
                case enExeStatus.GETLINKSTATASK:
                    AskGetCmd(recCmd, "+PINGSTAT:", SetGetLinkStat);
                    break;
                case enExeStatus.GETSTACHASK:
                    AskGetCmd(recCmd, "+STACH1:", SetGetStaCh);
                    // Marks the time read as enabled, which also ends a wait in ClearTimeRead.
                    timeRead = TimeReadState.TimeReadEn;
                    break;
                case enExeStatus.GETTIMESWASK:
                    AskGetCmd(recCmd, "+TIMESW:", GetTimeSW);
                    break;
                case enExeStatus.GETTIMESW2ASK:
                    AskGetCmd(recCmd, "+TIMESW:", GetTimeSW2);
                    break;

                // Write chain, entered at SETDHCPASK: GATEWAY, MASK, IP, PINGIP1 to 5, NAME,
                // PINGPARAM, POWRSTSET, TIME. Each value comes from its delegate called with null.
                // Steps are dlyTimems apart.
                case enExeStatus.SETDHCPASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETGATEWAYASK, "GATEWAY", SetGetGateWay);
                    break;
                case enExeStatus.SETGATEWAYASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETMASKASK, "MASK", SetGetMask);
                    break;
                case enExeStatus.SETMASKASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETIPASK, "IP", SetGetIP);
                    break;
                case enExeStatus.SETIPASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    pingIpIndex = 0;
                    // Same counting as the read chain: five PINGIP writes, then NAME.
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETDIPASK, "PINGIP" + (pingIpIndex + 1).ToString(), SetGetPingIP);
                    break;
                case enExeStatus.SETDIPASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    pingIpIndex++;
                    if (pingIpIndex < 5)
                        SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETDIPASK, "PINGIP" + (pingIpIndex + 1).ToString(), SetGetPingIP);
                    else
                    {
                        SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETNAMEASK, "NAME", SetGetName);
                    }
                    break;
                case enExeStatus.SETNAMEASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETPINGPARAM, "PINGPARAM", SetGetPingParam);
                    break;
                case enExeStatus.SETPINGPARAM:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETPOWRSTSETASK, "POWRSTSET", SetGetPowRstSet);
                    break;
                case enExeStatus.SETPOWRSTSETASK:
                    AskSendSetCmd(recCmd);
                    Thread.Sleep(dlyTimems);
                    SendSetCmd(_currSelectMac, _radioIP, enExeStatus.SETTIMEASK, "TIME", SetGetTime);
                    break;
                case enExeStatus.SETTIMEASK:
                    AskSendSetCmd(recCmd);
                    ShowMessage?.Invoke("参数写入完成！");
                    Thread.Sleep(dlyTimems);
                    // After the last write every parameter is read back through the read chain.
                    SendGetCmd(_currSelectMac, _radioIP, "AT+DHCP=?\r\n", enExeStatus.GETDHCPASK);
                    break;


                case enExeStatus.SETWDGRESTARTASK:
                case enExeStatus.DEFAULTASK:
                case enExeStatus.RSTASK:
                case enExeStatus.MANUALSENDASK:
                    AskSendSetCmd(recCmd);
                    if (recCmd.Contains("OK"))
                        ShowMessage?.Invoke("操作成功！");
                    // exeStatus is still the case's value here, since no call above changes it.
                    if (exeStatus == enExeStatus.DEFAULTASK)
                    {
                        // After a default reset it waits 2 s before reading all parameters back.
                        Thread.Sleep(2000);
                        SendGetCmd(_currSelectMac, _radioIP, "AT+DHCP=?\r\n", enExeStatus.GETDHCPASK);
                    }
                    break;
                
            }
        }

        public static void RadioAT()
        {
            // Ends any pending time-read state before the search.
            ClearTimeRead();
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_radioIP), 5000);

            //第一次发送
            exeStatus = enExeStatus.RADIO;
            string atCmd = "<00:00:00:00:00:00>,<" + GetLocalMAC(csni) + ">,AT\r\n";

            byte[] sendBytes = MyConvert.StringToByteArray(atCmd);
            udp.Send(sendBytes, sendBytes.Length, point);
        }


        /// <summary>
        /// 读取TimeSW
        /// </summary>
        /// <param name="atCmd"></param>
        public static void ReadTimeSw(string atCmd = null)
        {
            // Only channel 1 is read. A null argument asks ",1?" and routes to GetTimeSW. Any
            // other argument asks ",3?" and routes to GetTimeSW2; its text is not sent.
            timeSwCh = 1;
            if (atCmd == null)
                SendGetCmd(_currSelectMac, _radioIP, "AT+TIMESW=" + timeSwCh.ToString() + ",1?\r\n", enExeStatus.GETTIMESWASK);
            else
                SendGetCmd(_currSelectMac, _radioIP, "AT+TIMESW=" + timeSwCh.ToString() + ",3?\r\n", enExeStatus.GETTIMESW2ASK);
        }

        public static void AskRadioAT(string recCmd, string mac, string ip)
        {
            if (recCmd.Contains("OK\r\n"))
            {
                // Only new MACs are added, so a module answering twice keeps its first entry.
                if (!_dicCDviceInfo.ContainsKey(mac))
                {
                    CDeviceInfo devInfo = new CDeviceInfo();
                    devInfo.MAC = mac;
                    devInfo.IP = ip;
                    // Blank placeholders until the name reply arrives; linkStat stays null until
                    // the PINGSTAT reply.
                    devInfo.Ver = " ";
                    devInfo.DeviceName = " ";
                    devInfo.linkStat = null;
                
                    if(!_dicCDviceInfo.ContainsKey(mac))
                        _dicCDviceInfo.Add(mac, devInfo);
                }
            }
        }

        public static void GetDeviceName(string mac, string ip)
        {
            // Sent without changing exeStatus, so the name reply still takes the RADIO path.
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_radioIP), 5000);

            string atCmd = "<" + mac + ">,<" + GetLocalMAC(csni) + ">,AT+NAME=?\r\n";

            byte[] sendBytes = MyConvert.StringToByteArray(atCmd);
            udp.Send(sendBytes, sendBytes.Length, point);
        }

        /// <summary>
        /// Returns the text between the first ':' after the first '+' and the next '\r'. Example:
        /// "...,+NAME:Dev1\r\nOK" gives "Dev1". With no '\r' after the value it returns the rest of
        /// the string, and with no '+' it returns an empty string.
        /// </summary>
        public static string GetStringVal(string recCmd)
        {
            int plusIndex = recCmd.IndexOf('+');
            if (plusIndex < 0)
                return string.Empty;
            string valueStr = recCmd.Substring(plusIndex); //截取到 + 开始
            int start = valueStr.IndexOf(':') + 1;
            int crIndex = valueStr.IndexOf('\r');
            if (crIndex < start)
                return valueStr.Substring(start);
            valueStr = valueStr.Substring(start, crIndex - start); //截取第1个\r后的内容
            return valueStr;
        }

        public static void AskGetDeviceName(string recCmd, string mac)
        {
            if (exeStatus == enExeStatus.RADIO)
            {
                CDeviceInfo devInfo;
                // A name reply from a MAC not found by the search is ignored.
                if (!_dicCDviceInfo.TryGetValue(mac, out devInfo))
                    return;
                devInfo.DeviceName = GetStringVal(recCmd);
                // Keeps exeStatus at RADIO, so the PINGSTAT reply is handled by AskGetLinkStat.
                SendGetCmd(mac, _radioIP, "AT+PINGSTAT=?\r\n", enExeStatus.RADIO);
                
            }
            else
            {
                if (recCmd.Contains("+NAME:"))
                {
                    cKPParamGet.name = GetStringVal(recCmd);
                    SetGetName(cKPParamGet.name);
                }
                else
                {
                }
            }

        }

        public static void AskGetLinkStat(string recCmd, string mac)
        {
            CDeviceInfo devInfo;
            if (!_dicCDviceInfo.TryGetValue(mac, out devInfo))
                return;
            devInfo.linkStat = GetStringVal(recCmd);
            // Refreshes the device list row for this MAC once its link state is known.
            ShowdgvDeviceList(mac);
        }

        /// <summary>
        /// 手动发送
        /// </summary>
        /// <param name="atCmd"></param>
        public static void ManualSendAtCmd(string atCmd)
        {
            // The reply is shown, and "操作成功！" appears if it contains OK.
            SendGetCmd(_currSelectMac, _radioIP, atCmd, enExeStatus.MANUALSENDASK);
        }

        public static void SendGetCmd(string mac, string ip, string atCmd, enExeStatus stat)
        {
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_radioIP), 5000);

            // For example "<00:11:22:33:44:55>,<local MAC>,AT+IP=?\r\n".
            string signCmd = "<" + mac + ">,<" + GetLocalMAC(csni) + ">," + atCmd;

            byte[] sendBytes = MyConvert.StringToByteArray(signCmd);
            // Set before sending, so a fast reply is already routed to this step.
            exeStatus = stat;

            // Search traffic is not echoed to the message display.
            if (stat != enExeStatus.RADIO && DisplayMsg != null)
            	DisplayMsg(atCmd);

            udp.Send(sendBytes, sendBytes.Length, point);
        }

        /// <summary>
        /// 收到询问命令后处理
        /// </summary>
        /// <param name="recCmd"></param>
        /// <param name="JudgeStr"></param>
        /// <returns></returns>
        public static void AskGetCmd(string recCmd, string JudgeStr, SetGetDelegate showDisplay)
        {
            if (DisplayMsg != null)
                DisplayMsg("      " + recCmd.Substring(recCmd.IndexOf(',') + 1, recCmd.Length - (recCmd.IndexOf(',') + 1)));
           

            // Without the expected tag the value is not shown; the caller still goes on.
            if (recCmd.Contains(JudgeStr))
            {
                string valueStr = GetStringVal(recCmd);
                if (showDisplay != null)
                    showDisplay(valueStr);
            }
            else
            {
            }
        }

        #region AT设置
        /// <summary>
        /// 发送AT设置命令
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <param name="stat"></param>
        /// <param name="atCmd"></param>
        /// <param name="getParam">含值文本的委托函数</param>
        public static void SendSetCmd(string mac, string ip, enExeStatus stat, string atCmd, SetGetDelegate getParam)
        {
            // Set before sending so the reply is routed to this write step.
            exeStatus = stat;

            //Udp(Wlan)
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_radioIP), 5000);
            // The value comes from the UI through the delegate called with null. Calls with five
            // arguments bind to this overload, because C# prefers the candidate that needs no
            // default parameter.
            string atString = "<" + mac + ">,<" + GetLocalMAC(csni) + ">,AT+" + atCmd + "=" + getParam(null) + "\r\n";
                        
            byte[] sendBytes = MyConvert.StringToByteArray(atString);
            // The MACs hold only hex digits and ':', so the first 'T' is the one in "AT". Starting
            // one character earlier shows "AT+IP=...\r\n".
            DisplayMsg(atString.Substring(atString.IndexOf('T') - 1, atString.Length - (atString.IndexOf('T') - 1)));
            udp.Send(sendBytes, sendBytes.Length, point);
        }

        public static void SendSetCmd(string mac, string ip, enExeStatus stat, string atCmd, SetGetDelegate getParam, string action = null)
        {
            exeStatus = stat;

            //Udp(Wlan)
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_radioIP), 5000);
            // Passes action to the delegate in place of null.
            string atString = "<" + mac + ">,<" + GetLocalMAC(csni) + ">,AT+" + atCmd + "=" + getParam(action) + "\r\n";
                        
            byte[] sendBytes = MyConvert.StringToByteArray(atString);
            DisplayMsg(atString.Substring(atString.IndexOf('T') - 1, atString.Length - (atString.IndexOf('T') - 1)));
            udp.Send(sendBytes, sendBytes.Length, point);
        }

        /// <summary>
        /// 询问发送设置命令
        /// </summary>
        /// <param name="recCmd"></param>
        /// <returns></returns>
        public static void AskSendSetCmd(string recCmd)
        {
            // Shows the reply after its first comma; nothing else depends on whether it says OK.
            DisplayMsg("      " + recCmd.Substring(recCmd.IndexOf(',') + 1, recCmd.Length - (recCmd.IndexOf(',') + 1)));
            if (recCmd.Contains("OK\r\n"))
            {
                
            }
            else
            {
            }
        }
        #endregion
    }

}
