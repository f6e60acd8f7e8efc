/*
 * An access key pair, host and bucket name, all nullable strings that stay null until assigned.
 */
namespace PelroLor.Models
{
    /// <summary>
    /// 获取阿里云授权所需的数据
    /// </summary>
    internal class Oss
    {
        public string? AccessKeyId { get; set; }
        public string? AccessKeySecret { get; set; }
        public string? host { get; set; }
        public string? bucketName { get; set; }
    }
}
