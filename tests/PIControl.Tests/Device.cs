/*
 * Starts one in-process device server on a free loopback port the first time the class is used,
 * and points the program's link at it or at a port nobody listens on. Send sets or reads registers
 * directly, around the program. Parallel tests are off because all tests share this memory and the
 * static link settings.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using PIControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One device stand-in for all tests, and a plain line to it that bypasses the program.
/// </summary>
public static class Device
{
    private static readonly int Port = DeviceStandIn.Program.Start(0);

    public static void Use()
    {
        CommandAndControl.DeviceHost = "localhost";
        CommandAndControl.DevicePort = Port;
    }

    public static void UseNone()
    {
        // Opening and stopping a listener on port 0 gives a port that was just free, so connecting
        // to it is refused.
        TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        CommandAndControl.DevicePort = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
    }

    public static string Send(string line)
    {
        using (TcpClient client = new TcpClient("localhost", Port))
        {
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            writer.WriteLine(line);
            return new StreamReader(client.GetStream()).ReadLine();
        }
    }
}
