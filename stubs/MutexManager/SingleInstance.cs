// Stands in for the MutexManager package (SingleInstance.Start/Stop), which no served feed has.
// Named mutexes are not shared between processes under Mono, so the single-instance lock is a
// listening socket on a fixed loopback port: only one process (and one Start) can hold it.
using System.Net;
using System.Net.Sockets;

namespace MutexManager
{
    /// <summary>Keeps one copy of the program running.</summary>
    public static class SingleInstance
    {
        /// <summary>The loopback port that marks a running copy.</summary>
        public static int Port = 47813;

        private static TcpListener listener;

        /// <summary>Takes the lock; false when another copy already holds it.</summary>
        public static bool Start()
        {
            var candidate = new TcpListener(IPAddress.Loopback, Port);
            candidate.ExclusiveAddressUse = true;
            try
            {
                candidate.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            listener = candidate;
            return true;
        }

        /// <summary>Releases the lock taken by Start.</summary>
        public static void Stop()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }
    }
}
