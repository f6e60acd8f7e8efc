namespace PelroLor.Models
{
    /// <summary>
    /// 会议账号
    /// </summary>
    public class MeetInfo
    {
    }
}
