// Stand-in for the serial-to-network modules that CNetMomitor2 configures; it is not their
// firmware. It answers AT frames on 127.0.0.1 port 5000 from a settings table for each module,
// so that the library runs on a machine without the devices.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class DeviceStub
    {
        /// <summary>
        /// The settings of each module, by MAC.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Modules = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, string> names = new Dictionary<string, string>();
        private UdpClient udp;
        private Thread thread;

        /// <summary>
        /// Takes a MAC and a name for each module.
        /// </summary>
        public DeviceStub(params string[] macsAndNames)
        {
            for (int i = 0; i + 1 < macsAndNames.Length; i += 2)
            {
                names[macsAndNames[i]] = macsAndNames[i + 1];
                Modules[macsAndNames[i]] = StartingValues(macsAndNames[i + 1]);
            }
        }

        private static Dictionary<string, string> StartingValues(string name)
        {
            Dictionary<string, string> table = new Dictionary<string, string>();
            table["DHCP"] = "0";
            table["GATEWAY"] = "192.168.1.1";
            table["MASK"] = "255.255.255.0";
            table["IP"] = "192.168.1.100";
            for (int i = 1; i <= 5; i++)
            {
                table["PINGIP" + i] = "192.168.1." + i;
            }
            table["PINGSTAT"] = "1";
            table["NAME"] = name;
            table["POWRSTSET"] = "3";
            table["PINGPARAM"] = "5,60";
            table["TIME"] = "2018-01-01 00:00:00";
            table["STACH1"] = "2";
            table["TIMESW"] = "1,1,08:00,18:00";
            return table;
        }

        public void Start()
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 5000));
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            udp.Close();
            thread.Join();
        }

        private void Run()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                byte[] data;
                try
                {
                    data = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;   // Stop closed the socket
                }
                foreach (string answer in Answer(Encoding.UTF8.GetString(data)))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    udp.Send(bytes, bytes.Length, from);
                }
            }
        }

        /// <summary>
        /// A frame is "&lt;target MAC&gt;,&lt;sender MAC&gt;,command\r\n"; each module that it
        /// targets, by its MAC or by 00:00:00:00:00:00, answers "&lt;its MAC&gt;,reply".
        /// </summary>
        public List<string> Answer(string frame)
        {
            List<string> answers = new List<string>();
            string[] parts = frame.Split(new char[] { ',' }, 3);
            if (parts.Length < 3)
                return answers;
            string target = parts[0].Trim('<', '>');
            string command = parts[2].TrimEnd('\r', '\n');
            foreach (string mac in new List<string>(Modules.Keys))
            {
                if (target == mac || target == "00:00:00:00:00:00")
                    answers.Add("<" + mac + ">," + Reply(mac, command));
            }
            return answers;
        }

        private string Reply(string mac, string command)
        {
            int eq = command.IndexOf('=');
            if (eq < 0)
            {
                // AT, restart, watchdog restart and factory default
                if (command == "AT+DEFAULT")
                    Modules[mac] = StartingValues(names[mac]);
                return "OK\r\n";
            }
            Dictionary<string, string> table = Modules[mac];
            string key = command.Substring(0, eq);
            string value = command.Substring(eq + 1);
            if (!key.StartsWith("AT+") || !table.ContainsKey(key.Substring(3)))
                return "ERROR\r\n";
            key = key.Substring(3);
            if (value.EndsWith("?"))
                return "+" + key + ":" + table[key] + "\r\n";
            table[key] = value;
            return "OK\r\n";
        }

        /// <summary>
        /// Arguments: a MAC and a name for each module; two modules by default. Ctrl+C ends it.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 2)
                args = new string[] { "AA:BB:CC:DD:EE:01", "Module1", "AA:BB:CC:DD:EE:02", "Module2" };
            DeviceStub stub = new DeviceStub(args);
            stub.Start();
            Console.WriteLine("Device stand-in on 127.0.0.1:5000 with " + string.Join(", ", stub.Modules.Keys));
            stub.thread.Join();
        }
    }
}
