// Replacement for the grader PC's time server: answers every UDP datagram with the current UTC
// time as DateTime ticks in 8 bytes, sent back to where the request came from.
using System;
using System.Net;
using System.Net.Sockets;

namespace TimeServer
{
    class Program
    {
        /// <summary>
        /// Binds 127.0.0.2:9999, the address that the shipped AppSettings.xml names. SO_REUSEADDR
        /// lets it share the port with the program's own socket on the same machine.
        /// </summary>
        static void Main(string[] args)
        {
            UdpClient udpServer = new UdpClient();
            udpServer.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpServer.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 9999));
            while (true)
            {
                IPEndPoint ipRemote = new IPEndPoint(IPAddress.Any, 0);
                udpServer.Receive(ref ipRemote);
                byte[] abytTime = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
                udpServer.Send(abytTime, abytTime.Length, ipRemote);
            }
        }
    }
}
