using System;
using System.Data;
using System.IO;
using System.Text;
using Peldavia.MapgisK9.GisSever.Client;
using Peldavia.MapgisK9.GisSever.Client.BasDefine;
using Peldavia.MapgisK9.GisSever.Client.SerialDefine;

namespace Peldavia.MapgisK9.GisSever.Example
{
    /// <summary>用法：Example [opName] [mapName] [服务器地址] [端口]</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GisSeverClient client = new GisSeverClient();
            // The last argument, true, turns on the operation log that IsRequestSucc writes. A
            // port that is not a number makes int.Parse throw.
            client.InitWebSvr(args.Length > 2 ? args[2] : "127.0.0.1", args.Length > 3 ? int.Parse(args[3]) : 9999,
                AppContext.BaseDirectory, true);
            client.LogDir = Path.Combine(AppContext.BaseDirectory, "SysLog");

            BaseSerialOper oper = new BaseSerialOper();
            oper.opName = args.Length > 0 ? args[0] : "OpenMap";
            oper.mapName = args.Length > 1 ? args[1] : "world";
            BaseResultInfo result = client.TrySendRequest(oper);

            // IsRequestSucc gives 0 on failure, 1 on success without data and 2 on success with
            // data.
            Console.WriteLine("IsRequestSucc: " + client.IsRequestSucc(result, oper.opName));
            Console.WriteLine("ErrFlag: " + result.ErrFlag);
            Console.WriteLine("RtnCode: " + result.RtnCode);
            Console.WriteLine("ErrDisc: " + result.ErrDisc);
            // Only a result with unsettled set has data in rtnData worth parsing.
            if (!result.unsettled) return;

            DataSet ds;
            // The reply bytes are decoded to text first, because GetDSFromXML takes a string.
            client.GetDSFromXML(Encoding.Default.GetString(result.rtnData), out ds);
            foreach (DataTable table in ds.Tables)
            {
                Console.WriteLine("表 " + table.TableName + ":");
                foreach (DataRow row in table.Rows)
                    foreach (DataColumn column in table.Columns)
                        Console.WriteLine("  " + column.ColumnName + " = " + row[column]);
            }
        }
    }
}
