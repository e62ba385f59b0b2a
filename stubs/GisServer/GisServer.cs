// GIS 服务器替身：代替 MapGIS K9 GIS 服务器（C 端），只讲它的线协议，不做任何 GIS 操作。
// 请求：4 字节长度（BitConverter 的字节序）+ 请求 XML；应答：4 字节长度（网络字节序）+ <PwReturn>…</PwReturn>，成功时再接 # 和结果数据。
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Peldavia.MapgisK9.GisSever.Stubs
{
    public static class GisServer
    {
        public static void Main(string[] args)
        {
            TcpListener listener = Start(args.Length > 0 ? int.Parse(args[0]) : 9999);
            Console.WriteLine("GIS 服务器替身在 " + listener.LocalEndpoint + " 监听");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>在 127.0.0.1 的 port 端口（0 为任一空闲端口）开始监听，每个连接处理一个请求</summary>
        public static TcpListener Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    Task.Run(() => Serve(socket));
                }
            });
            return listener;
        }

        static void Serve(Socket socket)
        {
            using (NetworkStream stream = new NetworkStream(socket, true))
            {
                byte[] head = new byte[4];
                stream.ReadExactly(head);
                byte[] body = new byte[BitConverter.ToInt32(head, 0)];
                stream.ReadExactly(body);
                int end = Array.IndexOf(body, (byte)0);
                byte[] reply = Encoding.UTF8.GetBytes(Reply(Encoding.UTF8.GetString(body, 0, end < 0 ? body.Length : end)));
                stream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(reply.Length)));
                stream.Write(reply);
            }
        }

        /// <summary>按请求算出应答：有 opName 时回显请求，否则报错</summary>
        static string Reply(string request)
        {
            string opName;
            try
            {
                opName = (string)XElement.Parse(request).Element("opName");
            }
            catch (XmlException e)
            {
                return PwReturn(0, null, "ErrXmlDeserialize", e.Message);
            }
            if (string.IsNullOrEmpty(opName))
                return PwReturn(0, opName, "ErrOpName", "opName为空");
            return PwReturn(1, opName, "", "") + "#" + request.TrimEnd();
        }

        static string PwReturn(short flag, string opName, string code, string errmsg)
        {
            XElement re = new XElement("PwReturn", new XElement("opName", opName), new XElement("flag", flag),
                new XElement("code", code), new XElement("errmsg", errmsg));
            return re.ToString(SaveOptions.DisableFormatting);
        }
    }
}
