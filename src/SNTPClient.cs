using System;
using System.Net;
using System.Net.Sockets;

namespace iKeeperService
{
    /// <summary>
    /// Asks one server for the time with a single SNTP request over UDP port 123 (IPv4).
    /// </summary>
    class SNTPClient
    {
        private const int TIMEOUT_MS = 3000;
        private string host;
        private byte[] data;

        public SNTPClient(string host)
        {
            this.host = host;
        }

        /// <summary>
        /// The time the server received the request (bytes 32-39: seconds since 1900-01-01 UTC and
        /// a binary fraction), as local wall-clock time with DateTimeKind.Unspecified.
        /// </summary>
        public DateTime ReceiveTimestamp
        {
            get
            {
                ulong stamp = 0;
                for (int i = 32; i < 40; i++)
                {
                    stamp = (stamp << 8) | data[i];
                }
                double milliseconds = (stamp >> 32) * 1000.0 + (stamp & 0xFFFFFFFF) * 1000.0 / 0x100000000L;
                DateTime utc = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
                return DateTime.SpecifyKind(utc.ToLocalTime(), DateTimeKind.Unspecified);
            }
        }

        /// <summary>
        /// Throws when no reply comes in time or the reply can't be used. The local clock is not
        /// set, whatever updateSystemTime says.
        /// </summary>
        public void Connect(bool updateSystemTime)
        {
            byte[] request = new byte[48];
            // Version 3; on the wire a mode is its _Mode value plus one.
            request[0] = (byte)((3 << 3) | ((int)_Mode.Client + 1));

            using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
            {
                udp.Client.ReceiveTimeout = TIMEOUT_MS;
                udp.Connect(host, 123);
                udp.Send(request, request.Length);
                IPEndPoint remote = null;
                data = udp.Receive(ref remote);
            }
            if (data.Length < 48)
            {
                throw new Exception("[svr]SNTP reply from " + host + " is too short");
            }

            _LeapIndicator leap = (_LeapIndicator)(data[0] >> 6);
            _Mode replyMode = (_Mode)((data[0] & 7) - 1);
            _Stratum stratum = (_Stratum)data[1];

            if (leap == _LeapIndicator.Alarm || replyMode != _Mode.Server || stratum == _Stratum.Unspecified)
            {
                throw new Exception("[svr]SNTP reply from " + host + " can't be used");
            }
        }
    }
}
