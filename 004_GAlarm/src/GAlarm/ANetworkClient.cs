using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace GAlarm
{
    /// <summary>
    /// Callback types taking an ANetworkClient; ConnectionRead also passes text.
    /// </summary>
    public delegate void ConnectionRead(ANetworkClient ci, String text);
    public delegate void ConnectionClosed(ANetworkClient ci);

    /// <summary>
    /// A connected TCP socket that commands are written to, one UTF-8 line each. Replies are
    /// read by the caller straight from Socket.
    /// </summary>
    public class ANetworkClient
    {
        public Socket Socket;

        public ANetworkClient(Socket socket)
        {
            this.Socket = socket;
        }

        public void Send(String text)
        {
            this.Socket.Send(System.Text.Encoding.UTF8.GetBytes(text + "\n"));
        }
    }



}
