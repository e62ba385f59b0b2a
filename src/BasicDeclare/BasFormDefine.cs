/*
 * Plain serializable data holders: coordinate points, a rectangle, display-window parameters, and
 * BaseResultInfo, which each request path returns with its status, codes, timings and optional
 * binary payload.
 */
using System;


namespace Peldavia.MapgisK9.GisSever.Client.BasDefine
{
    /// <summary> 进行点【D_Dot】类型的定义
    /// 注意：此类要与C端《listtype.h》中的定义保持一致
    /// </summary>
    [Serializable]
    public class D_Dot
    {
        public double x;
        public double y;

        public D_Dot()
        { }
    }
    /// <summary>进行点位【D_Point】类型的定义 </summary>
    /// <remarks>注意：此类要与C端《listtype.h》中的定义保持一致</remarks>
    [Serializable]
    public class D_Point
    {
        public double x;
        public double y;
        public D_Point()
        { }
    }

    [Serializable]
    public class D_Rect
    {
        public double xmin;
        public double ymin;
        public double xmax;
        public double ymax;
        public D_Rect()
        { }
    }
    [Serializable]
    public class WinDispParam
    {
        public double rate;
        public double x0;
        public double y0;
        /// <summary>
        /// Created by the constructor, so a default-built WinDispParam never has a null rectangle.
        /// </summary>
        public D_Rect frc;
        public WinDispParam()
        {
            frc = new D_Rect();
        }
    }
    [Serializable]
    public class BaseResultInfo
    {
        public int ErrFlag; /* 1,正常；0,出错 */
        public string RtnCode; /*出错代码*/
        public string ErrDisc; /*出错信息，当ErrFlag=0时，会在RtnCode对应的出错信息后增加ErrDisc的出错信息*/
        public string ResultStr; /*操作返回的非图形数据*/
        public Int64 ResultSum; /*操作返回的列表中的记录总数*/
        public WinDispParam DispParam; /*操作返回的显示区参数*/
        /// <summary>
        /// Set to true only when a successful reply carried bytes after the '#' separator; those
        /// bytes are then in rtnData.
        /// </summary>
        public bool unsettled;/*如果返回的参数为TRUE，则需要根据结果数据类型转换为实体，进行不同操作*/
        public byte[] rtnData;/*返回的二进制数据*/
        public DateTime stOprTime;
        public DateTime edOprTime;
        public BaseResultInfo()
        {
            // Starts as success with an empty ErrDisc, so error text can be appended with +=
            // without a null check.
            ErrFlag = 1;
            ErrDisc = "";
            DispParam = new WinDispParam();

        }
        /// <summary>
        /// Replaces code and flag together but leaves ErrDisc alone, so text appended earlier
        /// survives a later call.
        /// </summary>
        public void SetBaseResultInfo(string resultCode, int errFlag)
        {
            RtnCode = resultCode;
            ErrFlag = errFlag;
        }
    }

}
