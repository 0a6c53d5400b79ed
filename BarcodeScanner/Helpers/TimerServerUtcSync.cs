/*
 * UTC time from the NTP server named by GlobalSetting.TimeServer, so that subscription dates are
 * not judged by a device clock the user can change. The server is asked in the background at
 * most once a minute; the answer is kept as the offset from the local clock, which is used alone
 * until a first answer arrives. A server that can't be reached therefore never delays a caller.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BarcodeScanner.Helpers
{
    public static class TimerServerUtcSync
    {
        private static TimeSpan offset = TimeSpan.Zero;
        private static DateTime nextQueryUtc = DateTime.MinValue;
        private static readonly object locker = new object();

        public static DateTime GetNetworkTime()
        {
            lock (locker)
            {
                if (DateTime.UtcNow >= nextQueryUtc)
                {
                    nextQueryUtc = DateTime.UtcNow.AddMinutes(1);
                    string server = GlobalSetting.Instance.TimeServer;
                    Task.Run(() => Query(server));
                }
                return DateTime.UtcNow + offset;
            }
        }

        private static void Query(string server)
        {
            try
            {
                // SNTP request: version 3, client mode; the server's transmit time is at byte 40.
                var ntpData = new byte[48];
                ntpData[0] = 0x1B;

                var addresses = Dns.GetHostAddresses(server);
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.ReceiveTimeout = 3000;
                    socket.Connect(new IPEndPoint(Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork), 123));
                    socket.Send(ntpData);
                    socket.Receive(ntpData);
                }

                ulong seconds = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
                ulong fraction = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];
                var networkTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(seconds * 1000 + fraction * 1000 / 0x100000000L);

                lock (locker)
                {
                    offset = networkTime - DateTime.UtcNow;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
