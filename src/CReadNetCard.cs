/*
 * Lists the machine's network adapters for the rest of the library, with their IPv4 addresses and
 * a type label read from the Windows registry. GetNetworkInterfaceMessage rebuilds the shared
 * _nciList that GetLocalMAC searches by Description. GetPhysicsNetworkCardIP builds a fresh list
 * on its own and returns IPv4 addresses only for adapters whose PnP instance ID starts with PCI.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;

using System.Net.NetworkInformation;

using Microsoft.Win32;
using System.Management;

using System.Diagnostics;

namespace MyLib2018
{
    public class CReadNetCard
    {
        /// <summary>
        /// Rebuilt by GetNetworkInterfaceMessage; read by CNetMomitor2.GetLocalMAC.
        /// </summary>
        public static List<NetCardInfo> _nciList = new List<NetCardInfo>();

        /// <summary>
        ///  初始化网卡信息
        /// </summary>
        public static void GetNetworkInterfaceMessage()
        {
            Debug.Print("<<====================输出网卡信息====================>>");
            // Cleared first, so calling it again does not add duplicates.
            _nciList.Clear();
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in interfaces)
            {
                NetCardInfo nci = new NetCardInfo();                

                // 网卡类型
                string strNetWorkCardType = "未知网卡";
                // Each adapter's Connection subkey is found by its Id. Without that subkey, no
                // type is assigned.
                string key = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + ni.Id + @"\Connection";
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key);
                if (registryKey != null)
                {
                    string fPnpInstanceID = registryKey.GetValue("PnpInstanceID", "").ToString();
                    int fMediaSubType = Convert.ToInt32(registryKey.GetValue("MediaSubType", 0));
                    // A PCI or USB instance ID means 物理网卡. Otherwise MediaSubType 1 gives 虚拟网卡 and
                    // 2 gives 无线网卡. Any other value keeps 未知网卡.
                    if ((fPnpInstanceID.Length > 3 && fPnpInstanceID.Substring(0, 3) == "PCI")
                        || (fPnpInstanceID.Length > 3 && fPnpInstanceID.Substring(0, 3) == "USB"))
                    {
                        strNetWorkCardType = "物理网卡";
                    }
                    else if (fMediaSubType == 1)
                    {
                        strNetWorkCardType = "虚拟网卡";
                    }
                    else if (fMediaSubType == 2)
                    {
                        strNetWorkCardType = "无线网卡";
                    }

                    Debug.Print("fMediaSubType:" + fMediaSubType + ",fPnpInstanceID:" + fPnpInstanceID);

                    nci.fCardType = strNetWorkCardType;
                    registryKey.Close();
                }

                nci.adapter.Id = ni.Id;
                nci.adapter.Name = ni.Name;
                nci.adapter.Description = ni.Description;
                nci.adapter.NetworkInterfaceType = ni.NetworkInterfaceType.ToString();
                nci.adapter.IsReceiveOnly = ni.IsReceiveOnly.ToString();
                nci.adapter.SupportsMulticast = ni.SupportsMulticast.ToString();
                nci.adapter.Speed = ni.Speed.ToString();
                // Stored as hex with no separators, which GetLocalMAC splits into pairs.
                nci.adapter.GetPhysicalAddress = ni.GetPhysicalAddress().ToString();


		        IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                UnicastIPAddressInformationCollection unicast = adapterProperties.UnicastAddresses;

                foreach (UnicastIPAddressInformation uni in unicast)
                {
                    // Only IPv4 addresses are kept; IPv6 entries are skipped.
                    if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        Debug.WriteLine("Ip Address .......... : {" + uni.Address.ToString() + "}");
                        nci.IPv4List.Add(uni.Address.ToString());
                    }
                }
                Debug.WriteLine(@"");

                _nciList.Add(nci);
            }
            Debug.Print("<<==================输出网卡信息结束==================>>");
        }

        public static IList<string> GetPhysicsNetworkCardIP()
        {
            List<string> AllnetworkCardIP = new List<string>();

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in interfaces)
            {
                string key = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" + ni.Id + @"\Connection";//连接的GUID 可以用WMI查询 
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key); //此连接是否存在 
                if (registryKey != null)
                {
                    string fPnpInstanceID = registryKey.GetValue("PnpInstanceID", "").ToString(); 
                    int fMediaSubType = Convert.ToInt32(registryKey.GetValue("MediaSubType", 0));  
                    // Only PCI adapters count here, unlike the type check above, which also
                    // accepts USB.
                    if (fPnpInstanceID.Length > 3 &&  fPnpInstanceID.Substring(0, 3) == "PCI")   // 物理网卡
                    {
                        IPInterfaceProperties adapterProperties = ni.GetIPProperties();
                        UnicastIPAddressInformationCollection unicast = adapterProperties.UnicastAddresses;
                        
                        foreach (UnicastIPAddressInformation uni in unicast)
                        {  
                            if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                            {  
                                AllnetworkCardIP.Add(uni.Address.ToString());
                            }
                        }
                    }  
                    registryKey.Close();
                } 
            } 


            return AllnetworkCardIP;
        }


    }
}
