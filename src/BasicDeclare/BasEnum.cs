/*
 * Status values for result flags: 0 means error, 1 means success.
 */
namespace Peldavia.MapgisK9.GisSever.Client.BasDefine
{
    /// <summary>
    /// 错误标志
    /// </summary>
    public enum ErrFlags 
    {
        ERROR_FLG = 0,
        RIGHT_FLG = 1
    }       
}
