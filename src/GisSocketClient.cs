/*
 * Performs one request-reply exchange per call over a new TCP connection: connect to the
 * configured IPv4 address, send the request text with a four-byte length prefix, read a four-byte
 * reply length and then exactly that many bytes, and close. Failures are not thrown to the caller;
 * they return null and leave a code readable through GetLastErrCode. The SafeSocket extension
 * methods turn a zero-byte send or receive into an exception so the transfer loops cannot spin
 * after the peer disconnects.
 */
using System;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.IO;

namespace Peldavia.MapgisK9.GisSever.Client
{

    [Serializable]
    class GisSocketClient
    {
        /// <summary>
        /// Timeout in seconds for both send and receive; the default 1800 becomes 1,800,000 ms on
        /// the socket.
        /// </summary>
        private int dOutTime;
        /// <summary>
        /// Last outcome: "ErrNull" after a completed exchange, "ErrXmlSerialize" or
        /// "ErrSocketConnect" after a failure.
        /// </summary>
        private string ErrCode;
        private string gisAddr;
        private int gisPort;
        private const long MAX_BUF_LEN = 20480;

        public GisSocketClient()
        {
            dOutTime = 1800;
            ErrCode = "";
            gisAddr = "127.0.0.1";
            gisPort = 9999;
        }

        public string GetLastErrCode()
        {
            return this.ErrCode;
        }

        public void SetGisServerAdd(string gisSvrIP, int gisSvrPort)
        {
            gisAddr = gisSvrIP;
            gisPort = gisSvrPort;
        }

        /// <summary>
        /// Returns the previous timeout; the new one applies to sockets created afterwards.
        /// </summary>
        public int SetOutTime(int outTime)
        {
            int tmp = dOutTime;
            dOutTime = outTime;
            return tmp;
        }

        /// <summary>
        /// Sends one ICMP echo with an 11-byte payload and no fragmentation; true only on Success.
        /// Exceptions from Ping are not caught.
        /// </summary>
        public static bool PingGisSvr(IPAddress ip, int timeout)
        {
            Ping test = new Ping();
            PingOptions options = new PingOptions();
            options.DontFragment = true;

            string data = "aaaaaaaaaaa";
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
            PingReply reply = test.Send(ip, timeout, buffer, options);

            return (reply.Status == IPStatus.Success);

        }

        /// <summary>
        /// obj must be non-null, since the serializer calls GetType on it.
        /// </summary>
        public byte[] SendRequest(object obj)
        {
            string str = XmlSerialization.SerializerXml(obj);

            if (string.IsNullOrEmpty(str))
            {
                this.ErrCode = "ErrXmlSerialize";
                return null;
            }

            return SendRequest(str);
        }

        public byte[] SendRequest(string xmlRequest)
        {
            this.ErrCode = "ErrNull";

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            socket.SendTimeout = dOutTime * 1000;
            socket.ReceiveTimeout = dOutTime * 1000;
            socket.NoDelay = true;
            try
            {
                // IPAddress.Parse needs a literal address, not a host name; a parse failure lands
                // in the catch like a connection failure.
                socket.Connect(IPAddress.Parse(gisAddr), gisPort);
                byte[] request = System.Text.Encoding.Default.GetBytes(xmlRequest);
                // The prefix is the byte count in BitConverter's machine byte order. Example: a
                // 300-byte request is sent as 304 bytes.
                request = BitConverter.GetBytes(request.Length).Concat(request).ToArray();

                // Sends at most 65536 bytes per call; a 150000-byte request goes out as 65536,
                // 65536 and 18928 when each call sends all it is given.
                for (int i = 0; i < request.Length; )
                    i += socket.SafeSend(request, i, Math.Min(request.Length - i, 0x10000), SocketFlags.None);

                int offset;
                byte[] lenBuff = new byte[4];
                for (offset = 0; offset < lenBuff.Length; )
                    offset += socket.SafeReceive(lenBuff, offset, lenBuff.Length - offset, SocketFlags.None);

                // The reply length is read as a big-endian (network order) 32-bit integer; a
                // negative value is treated as a dropped connection.
                int dataLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lenBuff, 0));
                if (dataLen < 0) throw new SocketException((int)SocketError.HostDown);
                byte[] data;
                using (MemoryStream received = new MemoryStream())
                {
                    // Example: a 50000-byte reply is read through a 20480-byte chunk as 20480,
                    // 20480 and 9040 when each receive fills its request. A zero length gives an
                    // empty array.
                    byte[] chunk = new byte[(int)Math.Min(dataLen, MAX_BUF_LEN)];
                    for (offset = 0; offset < dataLen; )
                    {
                        int bytes = socket.SafeReceive(chunk, 0, Math.Min(chunk.Length, dataLen - offset), SocketFlags.None);
                        received.Write(chunk, 0, bytes);
                        offset += bytes;
                    }
                    data = received.ToArray();
                }

                if (offset < dataLen) throw new SocketException((int)SocketError.HostDown);

                socket.Shutdown(SocketShutdown.Both);
                socket.Close();

                return data;
            }
            catch
            {
                // Any failure, including timeouts and a refused connection, closes the socket and
                // returns null.
                ErrCode = "ErrSocketConnect";
                socket.Close();
                return null;
            }
        }

    } // end of class GisSocketClient

    static class SafeSocket
    {
        /// <summary>
        /// 修复原Socket.Send函数中，socket断开后可能反复返回0的问题。
        /// </summary>
        /// <param name="socket">当前使用的socket</param>
        /// <param name="buffer">发送缓冲区</param>
        /// <param name="offset">发送起始位置</param>
        /// <param name="size">尝试发送的长度</param>
        /// <param name="socketFlags"></param>
        /// <returns>Send本身的返回值</returns>
        public static int SafeSend(this Socket socket, byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            int bytes = socket.Send(buffer, offset, size, socketFlags);

            //如果传进来的size为0，返回0说明send成功。
            //如果size不为0，返回<=0，就认为已经断开
            if (size > 0 && bytes < 1) throw new SocketException((int)SocketError.HostDown);
            return bytes;
        }
        /// <summary>
        /// 修复原Socket.Receive函数中，socket断开后可能反复返回0的问题。
        /// </summary>
        /// <param name="socket">当前使用的socket</param>
        /// <param name="buffer">接收缓冲区</param>
        /// <param name="offset">缓冲区起始位置</param>
        /// <param name="size">尝试接收的长度</param>
        /// <param name="socketFlags"></param>
        /// <returns>Receive本身的返回值</returns>
        public static int SafeReceive(this Socket socket, byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            int bytes = socket.Receive(buffer, offset, size, socketFlags);

            //如果传进来的size为0，返回0说明receive成功。
            //如果size不为0，返回<=0，就认为已经断开
            if (size > 0 && bytes < 1) throw new SocketException((int)SocketError.HostDown);
            return bytes;
        }
    }
}
