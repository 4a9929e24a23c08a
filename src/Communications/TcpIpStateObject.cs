/*
 * Pairs a socket with its own 256-byte buffer, allocated per instance.
 */
using System.Net.Sockets;

namespace WorkingHours.Communications
{
    public class TcpIpStateObject
    {
        public Socket workSocket;
        public const int BufferSize = 256;
        public byte[] buffer = new byte[BufferSize];
    }
}
