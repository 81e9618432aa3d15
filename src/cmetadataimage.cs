/*
 * Hold photo details that UtilMetadata.GetMeta reads as preformatted strings such as "ISO 200" or
 * "50mm". GPS data is kept in a separate record, and MetadataBlock checks that record before
 * drawing its GPS row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows.Threading;
using static Melratra.UtilMetadata;


namespace Melratra
{
    public class cGPSInfo
    {
        bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set { if (value != isValid) isValid = value; }
        }
        public String Latitude { get; set; }
        public String Longitude { get; set; }
        public String Altitude { get; set; }
        public String LatNS { get; set; }
        public String LongEW { get; set; }

    }
    public class cMetadataImage
    {
        /// <summary>
        /// MetadataBlock draws nothing while this is false.
        /// </summary>
        public Boolean isValid { get; set; }
        /// <summary>
        /// Null unless the file is a .jpg whose shell properties report a latitude.
        /// </summary>
        public cGPSInfo GPSInfo { get; set; }
        public String mm { get; set; } = String.Empty;
        public String F { get; set; } = String.Empty;
        public String Shutter { get; set; } = String.Empty;
        public String ExpComp { get; set; } = String.Empty; // EV
        public String ISO { get; set; } = String.Empty;
        public String DPI { get; set; } = String.Empty;
        public String flash { get; set; } = String.Empty;
        public String resolution { get; set; } = String.Empty;
        public String colorSpace { get; set; } = String.Empty;
        /// <summary>
        /// Left at default(DateTime) when no date could be parsed.
        /// </summary>
        public DateTime DateTaken { get; set; }

    }

}
