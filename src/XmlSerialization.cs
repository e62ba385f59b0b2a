/*
 * Converts operation objects to the compact XML text sent to the server and converts reply text
 * back into objects. Deserialization picks the target type from the root element's name inside a
 * namespace, SerialDefine by default. Failures return null instead of throwing, except for reader
 * errors raised before the try blocks.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Text;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using System.Collections.Generic;
using System.Linq;

namespace Peldavia.MapgisK9.GisSever.Client
{
    internal class XmlSerializeException : System.ApplicationException
    {

        public XmlSerializeException()
            : base()
        {
        }

        public XmlSerializeException(string message)
            : base(message)
        {
        }

    }
    [Serializable]
    public class XmlSerialization
    {
        /// <summary>
        /// Private constructor; only the static methods are used.
        /// </summary>
        private XmlSerialization()
        {

        }

        public static string SerializerXml(object OB)
        {
            Type myType = OB.GetType();


            XmlSerializer mySerializer = new XmlSerializer(myType);
            MemoryStream memoryStream = new MemoryStream();

            try
            {
                //将对象序列化到流中
                mySerializer.Serialize(memoryStream, OB);

                byte[] buff = memoryStream.ToArray();
                memoryStream.Close();
                System.Text.StringBuilder XmlStr = new System.Text.StringBuilder(200);

                string tmp = System.Text.Encoding.UTF8.GetString(buff, 0, buff.Length);


                XmlStr.Append(tmp);

                int atPos = tmp.IndexOf('>');
                // Removes the XML declaration line and its line break, then the root's xmlns
                // attributes: from the space before the first "xmlns" through the quote before the
                // first "\">", so the root tag ends as a bare <TypeName>. Output lacking those
                // parts makes the index arithmetic throw, which returns null.
                XmlStr.Remove(0, atPos + 1 + Environment.NewLine.Length);

                int oldPos = atPos + 1 + Environment.NewLine.Length;
                int pos2 = tmp.IndexOf("\">");
                atPos = tmp.IndexOf("xmlns");
                XmlStr.Remove(atPos - oldPos - 1, pos2 - atPos + 2);

                // Joins lines and drops one- or two-space indentation between tags; deeper
                // indentation stays. A CRLF is appended at the end.
                XmlStr.Replace(">" + Environment.NewLine, ">");
                XmlStr.Replace("> <", "><");
                XmlStr.Replace(">  <", "><");
                XmlStr.Append("\r\n");

                return XmlStr.ToString();
            }
            catch
            {
                return null;
            }

        }

        public static object DeserializerXml(string xmlString)
        {
            string nameSpace = "Peldavia.MapgisK9.GisSever.Client.SerialDefine";
            return DeserializerXml(xmlString, nameSpace);
        }


        public static object DeserializerXml(string xmlString, string nameSpace)
        {
            XmlTextReader reader = new XmlTextReader(xmlString, XmlNodeType.Element, null);
            // Malformed input can make MoveToContent throw, and that is outside the try.
            // Type.GetType with a name lacking an assembly finds only types in the calling
            // assembly or the core library; an unknown name gives null, the serializer constructor
            // throws and null is returned.
            reader.MoveToContent();/*
             * 取出根节点
             */
            string typeName = nameSpace + "." + reader.Name;
            Type myType = Type.GetType(typeName);


            try
            {
                XmlSerializer mySerializer = new XmlSerializer(myType);
                object ob = mySerializer.Deserialize(reader);
                reader.Close();
                return ob;

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Bytes are decoded with the system's default encoding, the same one the socket client
        /// uses for requests.
        /// </summary>
        public static object DeserializerXml(byte[] xmlString)
        {
            return DeserializerXml(System.Text.Encoding.Default.GetString(xmlString));
        }


        public static object DeserializerXml(byte[] xmlString, string nameSpace)
        {
            return DeserializerXml(System.Text.Encoding.Default.GetString(xmlString),nameSpace);
        }

    }
}
