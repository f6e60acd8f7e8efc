namespace PelroLor.Models
{
    /// <summary>
    /// 按小时统计
    /// </summary>
    public class TjNumInfo
    {
    }
}
