/*
 * Checks that requests serialize to compact XML, with no declaration or indentation and ending in
 * CRLF, and that the XML reads back. DeserializerXml picks the type from the root element, so it
 * can return a BaseSerialOper or a PwReturn.
 */
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;
using Xunit;

namespace Peldavia.MapgisK9.GisSever.Client.Tests
{
    public class XmlSerializationTests
    {
        [Fact]
        public void RequestSerializesCompactAndComesBack()
        {
            BaseSerialOper oper = new BaseSerialOper { opName = "OpenMap", mapName = "world", IP = "127.0.0.1" };

            string xml = XmlSerialization.SerializerXml(oper);

            // Elements follow the class's order rather than the initializer's, so IP comes before
            // mapName. Fields left unset are left out.
            Assert.Equal("<BaseSerialOper><opName>OpenMap</opName><IP>127.0.0.1</IP><mapName>world</mapName></BaseSerialOper>\r\n", xml);
            BaseSerialOper back = Assert.IsType<BaseSerialOper>(XmlSerialization.DeserializerXml(xml));
            Assert.Equal(("OpenMap", "world", "127.0.0.1"), (back.opName, back.mapName, back.IP));
        }

        [Fact]
        public void ReplyDeserializesAsPwReturn()
        {
            PwReturn re = Assert.IsType<PwReturn>(XmlSerialization.DeserializerXml(
                "<PwReturn><opName>OpenMap</opName><flag>0</flag><code>ErrOpName</code><errmsg>bad</errmsg></PwReturn>"));
            Assert.Equal((0, "ErrOpName", "bad"), (re.flag, re.code, re.errmsg));
        }

        [Fact]
        public void ObjectWithNoFieldSetGivesNull()
        {
            // The client reports this null as ErrXmlSerialize.
            Assert.Null(XmlSerialization.SerializerXml(new BaseSerialOper()));
        }
    }
}
