/*
 * Three reconnect states: still reconnecting, reconnected with state recovered, or reconnected
 * with it lost.
 */
using System.Net.Sockets;
using NLog;
using Libafp2fuse.Errors;

namespace Libafp2fuse
{
    public enum AFPReconnectStatus
    {
        Reconnecting,
        ReconnectedAndRecovered,
        ReconnectedAndLost,
    }
}
