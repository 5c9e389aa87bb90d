// Stand-in for the laser diode driver device, which can't be had here. It holds a zeroed byte
// memory and answers the device's line commands from it: "R address bytecount" gives the hex,
// "W address hex" stores it and gives OK, anything else gives ERR. It simulates nothing else.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        private static readonly byte[] Memory = new byte[0x10000];

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : Convert.ToInt32(ConfigurationManager.AppSettings["DevicePort"]);
            Console.WriteLine("Device stand-in listening on port " + Start(port));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the loopback port (0 picks a free one) and serves each client on its own
        /// thread; returns the port.
        /// </summary>
        public static int Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    writer.WriteLine(Answer(line.Trim().Split(' ')));
                }
            }
        }

        private static string Answer(string[] words)
        {
            try
            {
                int address = Convert.ToInt32(words[1], 16);
                lock (Memory)
                {
                    if (words.Length == 3 && words[0] == "R")
                    {
                        return BitConverter.ToString(Memory, address, int.Parse(words[2])).Replace("-", "");
                    }
                    if (words.Length == 3 && words[0] == "W" && words[2].Length % 2 == 0 && address + words[2].Length / 2 <= Memory.Length)
                    {
                        for (int i = 0; i < words[2].Length; i += 2)
                        {
                            Memory[address + i / 2] = Convert.ToByte(words[2].Substring(i, 2), 16);
                        }
                        return "OK";
                    }
                }
            }
            catch (Exception)
            {
            }
            return "ERR";
        }
    }
}
