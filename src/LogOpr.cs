/*
 * Appends timestamped lines to text logs in a given directory, creating the directory when needed.
 * User operation logs get one file per day (WebSvrOprLog_ plus yyyyMMdd) and exception logs one
 * per month (WebSvrExcLog_ plus yyyyMM). Errors while writing are swallowed, but directory
 * creation runs outside any try and can throw.
 */
using System;
using System.IO;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;

namespace Peldavia.MapgisK9.GisSever.Client
{
    public class LogOpr
    {
        public static void WriteOprLog(string LogFilePath, string logdata)
        {
            string LogFileName = "WebSvrOprLog_" + DateTime.Now.ToString("yyyyMMdd")+".txt";

            if (!Directory.Exists(LogFilePath))
            {
                Directory.CreateDirectory(LogFilePath);
            }
            LogFileName = Path.Combine(LogFilePath, LogFileName);
            WriteLog(LogFileName, logdata);  
        }
        public static void WriteExcLog(string LogFilePath, string logdata)
        {
            string LogFileName = "WebSvrExcLog_" + DateTime.Now.ToString("yyyyMM")+".txt";

            if (!Directory.Exists(LogFilePath))
            {
                Directory.CreateDirectory(LogFilePath);
            }
            LogFileName = Path.Combine(LogFilePath, LogFileName);
            WriteLog(LogFileName, logdata);  
        }
        /// <summary> 将日志信息追加写到指定文件</summary>
        /// <param name="LogFileName">日志文件名</param>
        /// <param name="logdata">待写入日志的数据</param>
        public static void WriteLog(string LogFileName, string logdata)
        {
            try
            {
                // Each line starts with the current time in brackets, formatted by the current
                // culture.
                string logLine = "[" + DateTime.Now.ToString() + "]" + logdata;
                FileStream fs = new FileStream(LogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                fs.Seek(0, SeekOrigin.End);
                // Text uses the system's default encoding; Flush before closing the stream pushes
                // the buffered line into the file.
                StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.Default);
                writer.WriteLine(logLine);
                writer.Flush();
                fs.Close();
            }
            catch (Exception)
            {
                return;
           }
        }

    }
}
