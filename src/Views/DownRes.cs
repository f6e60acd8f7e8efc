/*
 * Declares three internal property-only classes that hold fetched record fields, mostly as
 * strings, with nested classes for patient, doctor and hospital names. They carry no behavior, so
 * any mapping onto them relies on the property names matching the source keys.
 */
using PelroLor.Models;
using PelroLor.Utils;
using Newtonsoft.Json;
using System.IO;
using System.IO.Packaging;
using System.Windows;

namespace PelroLor.Views
{
    internal class FetchData1
    {
        public string uuid { get; set; }
        public string name { get; set; }
        public string dateUpdated { get; set; }
    }

    internal class FetchData2
    {
        public string id { get; set; }
        public myPatient patient { get; set; }
        public string changeOn { get; set; }
        public myDoctor doctor { get; set; }
        public myHospital hospital { get; set; }

        public class myPatient
        {
            public string name { get; set; }

        }
        public class myDoctor
        {
            public string name { get; set; }

        }
        public class myHospital
        {
            public string name { get; set; }

        }
    }
    internal class FetchData3
    {
        public string id { get; set; }
        public string f_id { get; set; }
        public string patientName { get; set; }
        public string create_time { get; set; }
        public string doctorName { get; set; }
        public string sourceName { get; set; }
        /// <summary>
        /// Written as Models.File because System.IO is also imported, and its File class would make
        /// the bare name ambiguous.
        /// </summary>
        public Models.File file { get; set; }
    }
}
