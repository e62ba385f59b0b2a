/*
 * Drives GisSeverClient against the stub server, which each test instance starts in-process on its
 * own loopback port and Dispose stops. The tests cover success with echoed data, refusal by the
 * server, no listener, a request that cannot be serialized, and the raw send methods. Client()
 * aims at the stub's port, and ClientWithoutServer() aims at a port with nothing listening.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;
using Peldavia.MapgisK9.GisSever.Stubs;
using Xunit;

namespace Peldavia.MapgisK9.GisSever.Client.Tests
{
    /// <summary>经 GisSeverClient 向进程内启动的 GIS 服务器替身发请求</summary>
    public class RequestTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and LocalEndpoint then reports the actual
        /// one.
        /// </summary>
        readonly TcpListener server = GisServer.Start(0);

        public void Dispose()
        {
            server.Stop();
        }

        GisSeverClient Client()
        {
            GisSeverClient client = new GisSeverClient();
            client.InitWebSvr("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port, AppContext.BaseDirectory, false);
            return client;
        }

        /// <summary>一个此刻无人监听的端口</summary>
        static GisSeverClient ClientWithoutServer()
        {
            // Binding to port 0 and stopping at once yields a port that was free a moment ago and
            // now has no listener, so connecting to it fails.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            GisSeverClient client = new GisSeverClient();
            client.InitWebSvr("127.0.0.1", port, AppContext.BaseDirectory, false);
            return client;
        }

        [Fact]
        public void RequestSucceedsWithResultData()
        {
            GisSeverClient client = Client();

            // The stub answers one request per connection and then closes it, so the second round
            // succeeds only because the client connects again for each send.
            for (int i = 0; i < 2; i++)
            {
                BaseResultInfo result = client.TrySendRequest(new BaseSerialOper { opName = "OpenMap", mapName = "world" + i });

                Assert.Equal((1, true), (result.ErrFlag, result.unsettled));
                // rtnData holds only the text after '#', without the PwReturn head. The
                // serializer's trailing CRLF is gone because the stub trims it.
                Assert.Equal("<BaseSerialOper><opName>OpenMap</opName><mapName>world" + i + "</mapName></BaseSerialOper>",
                    Encoding.UTF8.GetString(result.rtnData));
                Assert.True(result.stOprTime <= result.edOprTime);
                Assert.Equal(2, client.IsRequestSucc(result, "OpenMap"));
            }
        }

        [Fact]
        public void ServerRefusalGivesItsCodeAndMessage()
        {
            GisSeverClient client = Client();

            // An empty opName makes the stub reply with flag 0 and ErrOpName. The client copies
            // the code into RtnCode and places the message at the start of ErrDisc.
            BaseResultInfo result = client.TrySendRequest(new BaseSerialOper { opName = "", mapName = "world" });

            Assert.Equal((0, "ErrOpName"), (result.ErrFlag, result.RtnCode));
            Assert.StartsWith("opName为空", result.ErrDisc);
            Assert.Equal(0, client.IsRequestSucc(result, ""));
        }

        [Fact]
        public void NoServerOrNoRequestXmlGivesErrorCode()
        {
            GisSeverClient client = ClientWithoutServer();

            BaseResultInfo result = client.TrySendRequest(new BaseSerialOper { opName = "OpenMap" });
            // A failed connection gives ErrSocketConnect, and ErrDisc ends with that code's
            // looked-up description.
            Assert.Equal((0, "ErrSocketConnect"), (result.ErrFlag, result.RtnCode));
            Assert.EndsWith("连接GIS服务器失败", result.ErrDisc);

            // An operation with no field set serializes to null. ErrXmlSerialize is reported even
            // though no server is listening, so serialization is checked before connecting.
            result = client.TrySendRequest(new BaseSerialOper());
            Assert.Equal((0, "ErrXmlSerialize"), (result.ErrFlag, result.RtnCode));
        }

        [Fact]
        public void RawRequestsReturnTheReply()
        {
            BaseSerialOper oper = new BaseSerialOper { opName = "OpenMap" };
            // The raw reply is the PwReturn head, then '#', then the echoed request.
            string reply = "<PwReturn><opName>OpenMap</opName><flag>1</flag><code></code><errmsg></errmsg></PwReturn>"
                + "#<BaseSerialOper><opName>OpenMap</opName></BaseSerialOper>";

            Assert.Equal(reply, Client().SendRequest(XmlSerialization.SerializerXml(oper)));
            Assert.Equal(reply, Encoding.UTF8.GetString(Client().SendRequest_returnbyte(oper)));
            // Without a server, the string form gives an empty string and the byte form gives
            // null.
            Assert.Equal("", ClientWithoutServer().SendRequest(XmlSerialization.SerializerXml(oper)));
            Assert.Null(ClientWithoutServer().SendRequest_returnbyte(oper));
        }
    }
}
