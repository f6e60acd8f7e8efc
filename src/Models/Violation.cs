/*
 * Plain record of one violation entry; every member is a string except imgs, an array of VioImg.
 */
namespace PelroLor.Models
{
    public class Violation
    {
        public string id { get; set; }
        public string designer_name { get; set; }
        public string designer_nick_name { get; set; }
        public string money { get; set; }
        public string content { get; set; }
        public string cause { get; set; }
        public string result { get; set; }
        public string type { get; set; }
        /// <summary>
        /// Null until assigned, so check it before iterating.
        /// </summary>
        public VioImg[] imgs { get; set; }
        public string create_time { get; set; }
    }
}
