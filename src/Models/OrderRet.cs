/*
 * One return record linked to its order by oid, with five File arrays, reason and desc text, and
 * newest as a string rather than a bool.
 */
namespace PelroLor.Models
{
    public class OrderRet
    {
        public string? id { get; set; }
        public string? oid { get; set; }
        public File[]? file_cbct { get; set; }
        public File[]? file_ks { get; set; }
        public File[]? file_bs { get; set; }
        public File[]? file_qt { get; set; }
        public File[]? file_ds { get; set; }
        public string? ex_code { get; set; }
        public string? reason { get; set; }
        public string? desc { get; set; }
        public string? create_time { get; set; }
        public string? newest { get; set; }

    }
}
