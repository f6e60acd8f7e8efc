/*
 * Three small types: Log is one message with its time, LogType groups Log arrays under audit,
 * design and factory, and Pregress holds one step with its content, time, department and person.
 */
namespace PelroLor.Models
{
    public class Log
    {
        public string? msg { get; set; }
        public string? time { get; set; }
    }
    public class Pregress
    {
        /// <summary>
        /// 操作内容
        /// </summary>
        public string? Content { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string? EventTime { get; set; }
        /// <summary>
        /// 操作实验室
        /// </summary>
        public string? DepartmentName { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string? PersonName { get; set; }
    }
    /// <summary>
    /// Each of the three arrays can be null independently of the others.
    /// </summary>
    public class LogType
    {
        public Log[]? audit { get; set; }
        public Log[]? design { get; set; }
        public Log[]? factory { get; set; }

    }
}
