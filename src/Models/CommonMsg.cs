/*
 * A text entry with content, title and edit_time, all nullable strings that default to null.
 */
namespace PelroLor.Models
{
    public class CommonMsg
    {
        public string? content { get; set; }
        public string? id { get; set; }
        public string? name { get; set; }
        public string? nick_name { get; set; }
        public string? title { get; set; }
        public string? edit_time { get; set; }

    }
}
