/*
 * A chat or order list entry whose many nullable string properties are plain auto-properties,
 * while contentPath alone goes through a backing field and raises PropertyChanged. A bound view
 * therefore refreshes only when contentPath is reassigned; changing any other property after
 * binding shows no update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelroLor.Models
{
    public class ChatInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for contentPath; it is declared non-nullable but holds null until the
        /// setter first runs.
        /// </summary>
        private string _contentPath;
        public string? id { get; set; }
        public string? send_id { get; set; }
        public string? full_name { get; set; }
        public string? patient_name { get; set; }
        public string? project { get; set; }
        public string? headimgurl { get; set; }
        public string? company { get; set; }
        public string? name { get; set; }
        public string? nick_name { get; set; }
        public string? type_name { get; set; }
        public string? pro_types { get; set; }
        public string? order { get; set; }
        public string? uid { get; set; }
        public string? total { get; set; }
        public string? read { get; set; }
        public string? oid { get; set; }
        public string? mark { get; set; }
        public bool isSend { get; set; }
        public string? is_return { get; set; }
        public string? is_testr { get; set; }
        public string? audit_handle { get; set; }
        public string? msg_type { get; set; }
        public string? content { get; set; }
        public string contentPath
        {
            get { return _contentPath; }
            set
            {
                // The field is stored before the event fires, so handlers that read contentPath
                // see the new value; the event fires on every assignment, even when the value is
                // unchanged.
                _contentPath = value;
                OnPropertyChanged("contentPath");
            }
        }
        public string? create_time { get; set; }
        public string? create_time_dis { get; set; }
        public string? status { get; set; }
        public string? ids { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
