/*
 * Row model for an online package table. COLUMN_NAMES supplies the column name strings used with
 * it, one per stored property.
 */
using Microsoft.VisualBasic;

namespace SHIELD.Helpers
{
    public class TBL_ONLINE_PACKAGE
    {
        /// <summary>
        /// Query code can name columns through these read-only strings instead of repeating
        /// literals.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string Id = "Id";
            public static readonly string package_name = "package_name";
            public static readonly string package_base_url = "package_base_url";
            public static readonly string package_url = "package_url";
            public static readonly string thumbnail = "thumbnail";
            public static readonly string package_size = "package_size";
            public static readonly string class_or_competition = "class_or_competition";
            public static readonly string title_or_course = "title_or_course";
            public static readonly string price = "price";
            public static readonly string description = "description";
            public static readonly string search_tags = "search_tags";
            public static readonly string DownloadStatus = "DownloadStatus";
            public static readonly string PackageLocalPath = "PackageLocalPath";
            public static readonly string LicenseKey = "LicenseKey";
            /// <summary>
            /// Unlike the other entries, these two column strings differ from the names of the
            /// properties they pair with, IsStreamAllowed and IsDownloadAllowed.
            /// </summary>
            public static readonly string IsStreamingAllowed = "Is_Stream_Allowed";
            public static readonly string IsDownloadAllowed = "Is_Download_Allowed";
        }
        public int Id { get; set; }
        public string package_name { get; set; }
        public string package_base_url { get; set; }
        public string package_url { get; set; }
        public string thumbnail { get; set; }
        /// <summary>
        /// Size and price are kept as text, so numeric use needs parsing first.
        /// </summary>
        public string package_size { get; set; }
        public string class_or_competition { get; set; }
        public string title_or_course { get; set; }
        public string price { get; set; }
        public string description { get; set; }
        public string search_tags { get; set; }
        /// <summary>
        /// Nullable, so an unset flag stays distinct from an explicit false.
        /// </summary>
        public bool? IsDownloadAllowed { get; set; }
        public bool? IsStreamAllowed { get; set; }
        public string DownloadStatus { get; set; }
        public string PackageLocalPath { get; set; }
        public string LicenseKey { get; set; }
    }
}
