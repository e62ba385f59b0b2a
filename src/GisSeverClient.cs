/*
 * Public entry point for talking to the GIS server. It keeps the server address, map directory,
 * logging switches and two lookup tables, loaded from XML by InitWebSvr, mapping operation codes
 * to descriptions and error codes to messages. Each SendRequest overload builds a fresh
 * GisOprRequest with the current address, so address changes apply to the next call; the
 * BaseSerialOper overload also times the call and appends the looked-up error text. Logs go to
 * LogDir or a SysLog folder beside the map file, and the remaining methods turn XML text into
 * DataSets.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.Text;
using System.IO;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;


namespace Peldavia.MapgisK9.GisSever.Client
{
    [Serializable]
    public class GisSeverClient
    {
        /// <summary>
        /// Not assigned anywhere in this class; both appear in every user log line.
        /// </summary>
        public string userIP;
        public string loginName;
        bool writeUserLog;
        bool writeExceptionLog;
        string serverIP;
        int gisPort;
        string mapDir;
        /// <summary>
        /// Holds the result of the latest SendRequest(BaseSerialOper) call and is replaced by each
        /// one.
        /// </summary>
        BaseResultInfo result;
        DateTime operTime;
        string logDir;
        /// <summary>
        /// Keys are strings: operation names in HashOperMsg, error ids in HashErrMsg; values are
        /// the display texts.
        /// </summary>
        Hashtable HashOperMsg;
        Hashtable HashErrMsg;
        string errDescDir;
        bool oprFlish;

        public string UserIP
        {
            get { return userIP; }
        }

        public string LoginName
        {
            get { return loginName; }
        }
        public BaseResultInfo Result
        {
            get { return this.result; }
            set { this.result = value; }
        }

        bool WriteUserLog
        {
            get { return writeUserLog; }
            set { writeUserLog = value; }
        }
        bool WriteExceptionLog
        {
            get { return writeExceptionLog; }
            set { writeExceptionLog = value; }
        }
        public string ServerIP
        {
            get { return serverIP; }
            set { serverIP = value; }
        }

        public int GisPort
        {
            get { return gisPort; }
            set { gisPort = value; }
        }
        public string MapDir
        {
            get { return mapDir; }
            set { mapDir = value; }
        }
        public string LogDir
        {
            get { return logDir; }
            set { logDir = value; }
        }
        public string ErrDescDir
        {
            get { return errDescDir; }
            set { errDescDir = value; }
        }

        public bool OprFlish
        {
            get { return oprFlish; }
            set { oprFlish = value; }
        }

        #region 构造函数
        /// <summary>
        /// Defaults to a server on the local machine at port 9999 with empty lookup tables, so
        /// lookups return the fallback "unknown" texts until InitWebSvr loads the XML.
        /// </summary>
        public GisSeverClient()
        {
            serverIP = "127.0.0.1";
            gisPort = 9999;

            HashOperMsg = new Hashtable(100);
            HashErrMsg = new Hashtable(100);
            writeUserLog = true;
            writeExceptionLog = true;
            oprFlish = true;
        }

        /// <summary> 把用户操作数据写入日志文件 </summary>
        /// <param name="logdata">操作的描述信息</param>
        /// <remarks>如果利用对象的 LogDir 属性设置日志的存储路径，则把日志写到相应路径，
        /// 否则则把SysLog文件夹放到地图库所在目录下 </remarks>
        public virtual void WriteUserOprLog(string logdata)
        {
            if (!writeUserLog) return;
            // Without LogDir, the log goes to a SysLog folder beside the map file and that path is
            // cached in logDir, so later MapDir changes do not move it. Example: mapDir
            // D:\maps\city.mpj gives D:\maps\SysLog. With neither set, the line is dropped.
            if (string.IsNullOrEmpty(logDir))
            {
                if (string.IsNullOrEmpty(mapDir))
                {
                    return;
                }
                logDir = Path.Combine(Path.GetDirectoryName(mapDir), "SysLog");
            }

            LogOpr.WriteOprLog(logDir, logdata);
        }
        public virtual void WriteUserOprLog(int rtn, string OprName, int errCode)
        {
            if (!writeUserLog) return;
            string tmp = "用户:" + loginName + ",IP:" + userIP + " ";
            if (rtn > 0)
            {
                tmp += OprName + " 成功";
            }
            else
            {
                // The message is looked up by errCode's decimal text, but only when errCode is
                // below the number of loaded entries. Example: with 50 entries, code 7 reads key
                // "7" and code 60 gets the fixed text; a missing key yields an empty reason.
                if (HashErrMsg != null && errCode < HashErrMsg.Count)
                    tmp += OprName + "失败，原因:" + Convert.ToString(HashErrMsg[errCode.ToString()]);
                else
                    tmp += OprName + "失败，原因:no error message!";
            }

            WriteUserOprLog(tmp);
        }
        /// <summary>
        /// Unlike the int overload, the reason written is the code string itself, not its message
        /// from HashErrMsg.
        /// </summary>
        public virtual void WriteUserOprLog(int rtn, string OprName, string errCode)
        {
            if (!writeUserLog) return;
            string tmp = "用户:" + loginName + ",IP:" + userIP + " ";
            if (rtn > 0)
            {
                tmp += OprName + " 成功";
            }
            else
            {
                if (HashErrMsg != null)
                    tmp += OprName + "失败，原因:" + errCode;
                else
                    tmp += OprName + "失败，原因:no error message!";
            }

            WriteUserOprLog(tmp);
        }



        /// <summary>把系统出错的数据写入日志文件 </summary>
        /// <param name="errPos">出错的操作名称</param>
        /// <param name="errDesc">出错消息</param>
        /// <remarks>如果利用对象的 LogDir 属性设置日志的存储路径，则把日志写到相应路径，
        /// 否则则把SysLog文件夹放到地图库所在目录下 </remarks>
        public virtual void WriteSysExceptionLog(string errPos, string errDesc)
        {
            if (!WriteExceptionLog) return;
            // Same directory rule and caching as WriteUserOprLog, but the text goes to the monthly
            // exception log.
            if (string.IsNullOrEmpty(logDir))
            {
                if (string.IsNullOrEmpty(mapDir))
                {
                    return;
                }
                logDir = Path.Combine(Path.GetDirectoryName(mapDir), "SysLog");
            }
            string logdata = "错误位置:" + errPos + ",错误描述: " + errDesc;
            LogOpr.WriteExcLog(logDir, logdata);
        }

        #endregion
        #region 公用方法
        /// <summary>
        /// Call before sending requests. The lookup tables are reloaded only when errdescDir is
        /// non-empty; they are then replaced by new tables even if loading fails, leaving them
        /// empty or holding the entries read before the failure, and the load result is ignored.
        /// </summary>
        public void InitWebSvr(string gisSvrIP, int port, string errdescDir,bool writeLog)
        {
            this.serverIP = gisSvrIP;
            this.gisPort = port;
            this.errDescDir = errdescDir;
            this.writeUserLog = writeLog;
            if (!string.IsNullOrEmpty(errDescDir))
                InitMsgHash(@"GisErrAndOper.xml", "GisSvrCode", out HashOperMsg, out HashErrMsg);
        }
        /// <summary>
        /// Sends raw XML text and returns the reply decoded with the system's default encoding. A
        /// failed exchange yields null bytes, GetString throws, and the catch returns an empty
        /// string; this overload does not touch Result.
        /// </summary>
        public string SendRequest(string inputXmlStr)
        {
            string result = string.Empty;
             GisOprRequest gisOpr = new GisOprRequest();

             gisOpr.MapDir = this.mapDir;
            gisOpr.SetGisServerAdd(serverIP, gisPort);
            operTime = DateTime.Now;
            try
            {
                byte[] recdData = gisOpr.SendRequest(inputXmlStr);
                result = System.Text.Encoding.Default.GetString(recdData);

            }
            catch
            {
 
            }

            return result;
            
        }
        /// <summary>
        /// Exceptions from parsing, such as a reply whose root is not PwReturn, are not caught
        /// here; TrySendRequest wraps this call. The result is also stored in Result.
        /// </summary>
        public BaseResultInfo SendRequest(BaseSerialOper xmlOper)
        {
            //获得gis交互对象
            GisOprRequest gisOpr = new GisOprRequest();
            gisOpr.MapDir = this.mapDir;
            gisOpr.SetGisServerAdd(serverIP, gisPort);
            operTime = DateTime.Now;
            result = gisOpr.ProcessRequest(xmlOper);
            result.edOprTime = DateTime.Now;
            result.stOprTime = operTime;
            // ErrDisc then holds the server's errmsg, if any, followed by the table message for
            // RtnCode, or "未知错误-错误码:" plus the code when the table has none.
            if (result.ErrFlag == (int)ErrFlags.ERROR_FLG)
                result.ErrDisc += GetErrDescByCode(result.RtnCode);
            return result;
        }
        /// <summary>
        /// Returns the raw reply bytes without parsing or timing them, or null when serialization
        /// or the socket exchange failed.
        /// </summary>
        public byte[] SendRequest_returnbyte(BaseSerialOper xmlOper)
        {
            byte[] recdData = null;
            //获得gis交互对象
            GisOprRequest gisOpr = new GisOprRequest();
            gisOpr.MapDir = this.mapDir;
            gisOpr.SetGisServerAdd(serverIP, gisPort);
            operTime = DateTime.Now;
            try
            {
                recdData = gisOpr.SendRequest(xmlOper);
            }
            catch
            {

            }
            return recdData;
        }
        /// <summary>
        /// On an exception it writes the operation name and its description to the exception log
        /// and returns an "ErrUnknown" error result; that result has no timing and is not stored in
        /// Result.
        /// </summary>
        public BaseResultInfo TrySendRequest(BaseSerialOper xmlOper)
        {
            BaseResultInfo rlt;
            try
            {
                rlt = SendRequest(xmlOper);
            }
            catch (Exception ee)
            {
                string opName = xmlOper.opName;
                opName += "-" + GetOperDescByCode(xmlOper.opName);
                WriteSysExceptionLog(opName, ee.ToString());
                rlt = new BaseResultInfo();
                rlt.SetBaseResultInfo("ErrUnknown", (int)ErrFlags.ERROR_FLG);
            }
            return rlt;
        }
        /*
         * 判断请求是否成功, 0 表示失败, 1 表示成功 , 2 表示未处理成功
         */
        public static short IsRequestSucc(BaseResultInfo ResultInfo)
        {
            if (ResultInfo == null)
                return 0;

            if (ResultInfo.ErrFlag == (int)ErrFlags.RIGHT_FLG)
            {
                if (ResultInfo.unsettled)
                    return 2;
                else
                    return 1;
            }

            return 0;
        }
        /*
         * 判断请求是否成功, 0 表示失败, 1 表示成功 , 2 表示未处理成功
         */
        public short IsRequestSucc(BaseResultInfo ResultInfo, string OprName)
        {
            // ResultInfo must be non-null when user logging is on, because its times are read
            // below.
            short rtn = IsRequestSucc(ResultInfo);
            string opDesc = GetOperDescByCode(OprName);
            if (this.writeUserLog)
            {
                TimeSpan span = ResultInfo.edOprTime - ResultInfo.stOprTime;
                // Elapsed seconds; example: times 1250 ms apart log "Time:1.25sec". Since 2 is
                // above 0, a result with a payload is logged as success.
                double dTime = span.TotalMilliseconds / 1000;
                string sTime = dTime.ToString();
                opDesc += " Time:" + sTime + "sec ";
                WriteUserOprLog(rtn, opDesc, ResultInfo.RtnCode);
            }
            return rtn;
        }
        #endregion
        #region 错误码
        /// <summary>
        /// Fills both tables from XmlName under errDescDir; returns 1 on success and 0 when the
        /// file cannot be read or parsed.
        /// </summary>
        private short InitMsgHash(string XmlName, string XmlFNode, out Hashtable OperMsg, out Hashtable ErrMsg)
        {
            // Without errDescDir, it uses the bin folder beside the map file, e.g.
            // D:\maps\city.mpj gives D:\maps\bin; mapDir must then contain a backslash, since this
            // runs outside the try.
            if (string.IsNullOrEmpty(errDescDir))
            {
                int pos = mapDir.LastIndexOf('\\');
                errDescDir = mapDir.Remove(pos, mapDir.Length - pos);
                errDescDir += @"\bin";
            }

            string sFile = Path.Combine(errDescDir, XmlName);
            OperMsg = new Hashtable(100);
            ErrMsg = new Hashtable(100);

            string SonNote = string.Empty;
            string tmpStr = string.Empty;
            string codeKey;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sFile);
                // Expects a root element named XmlFNode whose children are all elements; OperCodes
                // entries supply name and value, ErrorCodes entries supply id and value.
                XmlNodeList nodeFList = doc.SelectSingleNode(XmlFNode).ChildNodes;
                foreach (XmlNode node in nodeFList)
                {
                    XmlElement son = (XmlElement)node;
                    SonNote = son.Name;
                    if (SonNote.Equals("OperCodes"))
                    {
                        XmlNodeList nodeOperCodeList = son.ChildNodes;
                        foreach (XmlNode operCode in nodeOperCodeList)
                        {
                            XmlElement code = (XmlElement)operCode;
                            tmpStr = code.GetAttribute("value");//获得value的属性值
                            // Entries with an empty value are skipped, so their codes fall back to
                            // the unknown text.
                            if (tmpStr == "") continue;
                            codeKey = code.GetAttribute("name");
                            // A repeated name makes Add throw, which ends the load with 0 while
                            // keeping entries already added.
                            OperMsg.Add(codeKey, tmpStr);
                        }
                    }
                    else if (SonNote.Equals("ErrorCodes"))
                    {
                        XmlNodeList nodeErrCodeList = son.ChildNodes;
                        foreach (XmlNode errCode in nodeErrCodeList)
                        {
                            XmlElement code = (XmlElement)errCode;
                            tmpStr = code.GetAttribute("value");//获得value的属性值
                            if (tmpStr == "") continue;
                            codeKey = code.GetAttribute("id");

                            ErrMsg.Add(codeKey, tmpStr);
                        }
                    }
                }

            }
            catch
            {
                return 0;
            }
            return 1;
        }
        //根据操作ID号取出相应的操作名称
        public string GetOperDescByCode(string OperName)
        {
            string rtn = "";
            if (HashOperMsg != null)
            {
                rtn = Convert.ToString(HashOperMsg[OperName]);
            }

            if (string.IsNullOrEmpty(rtn))
            {
                rtn = "未知操作-操作:" + OperName;
            }

            return rtn;
        }

        //根据错误码取出相应的错误信息
        public string GetErrDescByCode(string ErrCode)
        {
            string rtn = "";
            if (HashErrMsg != null)
            {
                rtn = Convert.ToString(HashErrMsg[ErrCode]);
            }

            if (string.IsNullOrEmpty(rtn))
            {
                rtn = "未知错误-错误码:" + ErrCode;
            }

            return rtn;
        }

        #endregion
        #region xml转化为dataset

        /// <summary> 将符合.NET框架描述的xmlString转换为一个数据集。
        ///     .NET格式的数据集转换为xml字符串只需要直接使用数据集的相关方法即可：ds.GetXml()
        /// </summary>
        /// <param name="xmlstr">.NET数据集描述的字符串</param>
        /// <param name="ds">提出参数返回的数据集</param>
        /// <remarks>
        ///     描述之间要求最少有一个字节的分隔（可以使用空格或制表符）。
        /// </remarks>
        public void GetDSFromXML(string xmlstr, out DataSet ds)
        {
            try
            {
                // The XmlNodeType.Element context lets the text be a fragment with several
                // top-level elements. On any parse failure ds is set to null rather than left
                // empty.
                XmlTextReader reader = new XmlTextReader(xmlstr, XmlNodeType.Element, null);
                ds = new DataSet("xmlString");
                ds.ReadXml(reader, XmlReadMode.InferSchema);
                reader.Close();
            }
            catch
            {
                ds = null;
            }

        }
        /// <summary>将XML格式的文件转换成数据集</summary>
        /// <param name="xmlstr">一个用字符串描述的XML文档</param>
        /// <param name="ds">提出参数返回的数据集</param>
        /// <param name="self">是否是按用户自定义的方式进行转换</param>
        /// <remarks>
        ///  如果self是TRUE，则是按用户自定义的方式进行转换。用户自定义方式的要求有3点：
        ///        1）、<节点名称>  节点值空格    后面必须有空格分离节点占一行；
        ///        2）、导出表的表名为：<xmlDocument  xmlns="http://tempuri.org/DataSet1.xsd">
        ///        3）、以</根节点>，结束
        ///    如果self是FALSE，调用.NET格式的数据集转换方法
        ///    </remarks>
        public void GetDSFromXML(string xmlstr, out DataSet ds, bool self)
        {
            DataTable dt = null;
            ds = new DataSet();
            ArrayList rows = new ArrayList();


            if (!self) GetDSFromXML(xmlstr, out ds);
            else
            {
                try
                {
                    XmlTextReader reader = new XmlTextReader(xmlstr, XmlNodeType.Element, null);
                    rows.Clear();
                    while (reader.Read())
                    {

                        string tmp = reader.Name.Trim();
                        // Wrapper elements with these names are passed over, so their children
                        // become the tables.
                        if (tmp == "xmlDocument" || tmp == "xmlRltStr")
                        {
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (rows.Count == 0)
                            {
                                dt = new DataTable(); dt.TableName = tmp;
                                DataRow newRow = dt.NewRow();
                                dt.Rows.Add(newRow);
                                rows.Add(tmp);
                            }
                            else
                            {
                                // Moves onto the child's text node to read its value; rows tracks
                                // open element names so the table is added only when its own end
                                // tag closes.
                                reader.Read();
                                string tmp2 = reader.Value.Trim();
                                // A repeated child name replaces the earlier column, so only its
                                // last value is kept.
                                if (dt.Columns.IndexOf(tmp) != -1)
                                    dt.Columns.Remove(tmp);
                                dt.Columns.Add(tmp);
                                dt.Rows[0][tmp] = tmp2;
                                rows.Add(tmp);
                            }

                        }
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (rows.Count > 0) rows.Remove(tmp);

                            if (rows.Count == 0)
                            {
                                ds.Tables.Add(dt); dt = null;
                            }

                        }
                    }
                }
                catch
                {
                    // Any failure discards tables already built and returns null.
                    ds = null;
                }
            }
        }
        /// <summary>
        /// Parses only the text before the first '#' with the standard conversion. With no '#' or
        /// '#' at the start it returns an empty DataSet; a parse failure returns null.
        /// </summary>
        private DataSet getDSFromResult(string xmlString)
        {
            DataSet ds = new DataSet();
            if (!string.IsNullOrEmpty(xmlString))
            {
                int Mpos = xmlString.IndexOf("#");
                if (Mpos > 0)
                {
                    string txmlStr = xmlString.Substring(0, Mpos);
                    GetDSFromXML(txmlStr, out ds);
                }

            }
            return ds;
        }

        #endregion

    } // end of class GisSeverClient
}
