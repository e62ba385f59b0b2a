/*
 * Sends one operation object through the inherited socket client and turns the raw reply into a
 * BaseResultInfo. The reply is split at its first '#': the bytes before it are deserialized as XML
 * into a PwReturn status, and any bytes after it become the binary payload. Transport and parse
 * failures come back as error codes rather than exceptions.
 */
using System;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;
using System.IO;

namespace Peldavia.MapgisK9.GisSever.Client
{
    [Serializable]
    class GisOprRequest : GisSocketClient
    {
        /// <summary>
        /// Replies shorter than this many bytes are treated as a communication failure.
        /// </summary>
        private const int MAX_HEAD_LEN = 10;
        private string mapDir;
        public string MapDir
        {
            set { mapDir = value; }
        }
        public GisOprRequest()
            : base()
        {

        }

        public BaseResultInfo ProcessRequest(BaseSerialOper xmlOperObj)
        {
            BaseResultInfo rlt = new BaseResultInfo();
            byte[] recdData = SendRequest(xmlOperObj);
            rlt.SetBaseResultInfo("", (int)ErrFlags.RIGHT_FLG);
            int pos, len;
            byte[] info;

            // The code comes from the socket client: "ErrNull" remains when the exchange finished
            // but returned too little, so it is reported as "ErrCommunication"; otherwise it is
            // "ErrXmlSerialize" or "ErrSocketConnect".
            if ((recdData == null) || (recdData.Length < MAX_HEAD_LEN))
            {
                string ecode = this.GetLastErrCode();
                if (ecode == "ErrNull")
                    ecode = "ErrCommunication";
                rlt.SetBaseResultInfo(ecode, (int)ErrFlags.ERROR_FLG);
                return rlt;
            }
            pos = 0;
            len = recdData.Length;
            // Drops one trailing NUL so it is not counted in the payload. Example: 30 bytes ending
            // in NUL with '#' at index 20 give len 29, an XML header of bytes 0 to 19 and a
            // payload of bytes 21 to 28.
            if (recdData[len - 1] == '\0') len = len - 1;


            while (pos < len && recdData[pos] != '#') pos++;
            info = new byte[pos];
            Array.Copy(recdData, 0, info, 0, pos);

            BaseSerialOper tmp = (BaseSerialOper)XmlSerialization.DeserializerXml(info);

            if (tmp == null)
            {
                rlt.SetBaseResultInfo("ErrXmlDeserialize", (int)ErrFlags.ERROR_FLG);
                return rlt;
            }
            // The cast needs the root element to be PwReturn; any other root type throws here,
            // which TrySendRequest in the client catches.
            PwReturn re = (PwReturn)tmp;
            rlt.SetBaseResultInfo("", (int)ErrFlags.RIGHT_FLG);
            if (re.flag != (short)ErrFlags.RIGHT_FLG)
            {
                rlt.SetBaseResultInfo(re.code, (int)ErrFlags.ERROR_FLG);
                rlt.ErrDisc += re.errmsg;
            }
            else
            {
                // Skips the '#'. With no '#' at all, pos was len, so len becomes -1 and the result
                // returns as success with no payload.
                pos++;
                len -= pos;
                if (len < 1) return rlt;

                byte[] buffer = new byte[len];
                Array.Copy(recdData, pos, buffer, 0, len);
                rlt.unsettled = true;
                rlt.rtnData = buffer;
            }

            return rlt;

        }


        private static short CreateFile(string fname, byte[] recdData)
        {
            try
            {
                FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                BinaryWriter bw = new BinaryWriter(fs);


                bw.Write(recdData, 0, recdData.Length);

                bw.Close();
                fs.Close();

            }
            catch (Exception)
            {
                return 0;
            }


            return 1;
        }

        /// <summary>
        /// Runs a program hidden and waits for it; returns its exit code, or 0 when starting or
        /// waiting throws.
        /// </summary>
        private static int system(string fileName, string args)
        {

            try
            {
                System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
                info.UseShellExecute = false;
                info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                info.Arguments = args;
                info.FileName = fileName;
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(info);
                p.WaitForExit();
                if (p.HasExited)
                {
                    return p.ExitCode;
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Returns the bytes before the first separator, the whole array when there is none, and
        /// null for null or empty input or a separator at index 0.
        /// </summary>
        private static byte[] GetFirstString(byte[] recdData, char separator)
        {
            if (recdData == null) return null;

            int pos = 0;
            int len = recdData.Length;
            while (pos < len && recdData[pos] != separator) pos++;
            if (pos < 1) return null;
            byte[] info = new byte[pos];
            Array.Copy(recdData, 0, info, 0, pos);
            return info;
        }

        private static byte[] GetFirstString(byte[] recdData)
        {
            return GetFirstString(recdData, '#');

        }

    }// end of class GisOprRequest
}
