/*
 * Checks how the client looks up operation and error descriptions, and where it writes its two
 * logs. The operation log is a daily file in LogDir, and IsRequestSucc writes it only while
 * InitWebSvr's last argument is true. The exception log is a monthly file in a SysLog folder
 * beside MapDir's parent. xUnit builds a new instance for each test, so each test gets its own
 * temporary directory, which Dispose deletes.
 */
using System;
using System.IO;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Xunit;

namespace Peldavia.MapgisK9.GisSever.Client.Tests
{
    public class LogAndMessageTests : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void MessagesComeFromShippedFile()
        {
            GisSeverClient client = new GisSeverClient();
            client.InitWebSvr("127.0.0.1", 9999, AppContext.BaseDirectory, false);

            Assert.Equal("打开地图", client.GetOperDescByCode("OpenMap"));
            Assert.Equal("连接GIS服务器失败", client.GetErrDescByCode("ErrSocketConnect"));
            // Unknown keys give a fallback text that names the key, not null.
            Assert.Equal("未知操作-操作:X", client.GetOperDescByCode("X"));
            Assert.Equal("未知错误-错误码:X", client.GetErrDescByCode("X"));
        }

        [Fact]
        public void OperationLogLandsInLogDir()
        {
            GisSeverClient client = new GisSeverClient();
            client.InitWebSvr("127.0.0.1", 9999, AppContext.BaseDirectory, true);
            client.LogDir = dir;
            BaseResultInfo failed = new BaseResultInfo();
            // An ErrFlag of ERROR_FLG marks the result failed, while a fresh BaseResultInfo counts
            // as success.
            failed.SetBaseResultInfo("ErrSocketConnect", (int)ErrFlags.ERROR_FLG);

            client.IsRequestSucc(new BaseResultInfo(), "OpenMap");
            client.IsRequestSucc(failed, "OpenMap");

            string logFile = Path.Combine(dir, "WebSvrOprLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            string[] lines = File.ReadAllLines(logFile);
            // Each IsRequestSucc call adds one line. A success line ends in 成功, and a failure line
            // ends with the error code after 原因.
            Assert.Equal(2, lines.Length);
            Assert.Contains("打开地图", lines[0]);
            Assert.EndsWith("成功", lines[0]);
            Assert.EndsWith("失败，原因:ErrSocketConnect", lines[1]);

            // Calling InitWebSvr again with false turns logging off for the same client, so the
            // count stays at 2.
            client.InitWebSvr("127.0.0.1", 9999, AppContext.BaseDirectory, false);
            client.IsRequestSucc(failed, "OpenMap");
            Assert.Equal(2, File.ReadAllLines(logFile).Length);
        }

        [Fact]
        public void ExceptionLogLandsBesideMapDir()
        {
            GisSeverClient client = new GisSeverClient();
            // With MapDir at maps/world, the exception log goes to maps/SysLog, in a file named by
            // year and month.
            client.MapDir = Path.Combine(dir, "maps", "world");

            client.WriteSysExceptionLog("OpenMap", "boom");

            string log = File.ReadAllText(Path.Combine(dir, "maps", "SysLog", "WebSvrExcLog_" + DateTime.Now.ToString("yyyyMM") + ".txt"));
            Assert.Contains("错误位置:OpenMap,错误描述: boom", log);
        }
    }
}
