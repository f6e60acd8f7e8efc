/*
 * Data shape for one chat record: header strings, an array of oids and an array of Messages, held
 * in auto-properties with no logic.
 */
using PelroLor.Models;

namespace PelroLor.Utils
{
    public class ChatMessage
    {
        public string id { get; set; }
        public string order { get; set; }
        public string patient_name { get; set; }
        public string doctor_name { get; set; }
        public string company { get; set; }
        public string pro_types { get; set; }
        public string mark { get; set; }

        public string time { get; set; }
        public string[] oids { get; set; }
        public Messages[] msgList { get; set; }
    }
}
