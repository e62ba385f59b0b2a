/*
 * XML message types: replies are deserialized into the class named like their root element, so
 * names must match the server's; PwReturn adds the status flag, where 1 is success, plus code and
 * message.
 */
using System;

namespace Peldavia.MapgisK9.GisSever.Client.SerialDefine
{
    [Serializable]
    public class BaseSerialOper
    {
        public string opName;
        public string IP;
        public string log;
        public string psw;
        public string mapName;
        public string IOStr; //客户端响应服务端的信息填到该字段中 
        public string url;
    }
    [Serializable]
    public class PwReturn : BaseSerialOper
    {
        public short flag;
        public string code;
        public string errmsg;
        public string fName;
    }
}
