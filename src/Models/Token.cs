/*
 * The token string plus a dynamic user whose members resolve only at run time.
 */
namespace PelroLor.Models
{
    public class Token
    {
        /// <summary>
        /// 获取到的访问api的token
        /// </summary>
        public string? token { get; set; }
        public dynamic? user { get; set; }
    }
}
