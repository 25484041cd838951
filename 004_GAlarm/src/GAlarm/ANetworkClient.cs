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



}
