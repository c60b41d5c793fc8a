/*
 * Describes one metadata row. COLUMN_NAMES holds the column-name strings, and the instance
 * properties hold one row's typed values, each property named exactly like its column string.
 */
using System;

namespace PELRARA
{
    class TBL_METADATA
    {
        /// <summary>
        /// These are static readonly rather than const, so the strings are read at run time instead
        /// of being copied into every caller when it compiles.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string AppVersion = "AppVersion";
            public static readonly string IsDeviceEnabled = "IsDeviceEnabled";
            public static readonly string DeviceConnectedToServerOn = "DeviceConnectedToServerOn";
            public static readonly string LastDataUploadDate = "LastDataUploadDate";
            public static readonly string LastDataDownloadDate = "LastDataDownloadDate";
            public static readonly string IsLocalMacAddressUpdated = "IsLocalMacAddressUpdated";
            public static readonly string ServerMacAddressUpdateStatus = "ServerMacAddressUpdateStatus";
            public static readonly string HDMI_VGA_Enabled = "HDMI_VGA_Enabled";
            public static readonly string Max_Screen_Size = "Max_Screen_Size";
            public static readonly string LastPlayerParamsSyncedOn = "LastPlayerParamsSyncedOn";
            public static readonly string LastLiveStreamSyncedOn = "LastLiveStreamSyncedOn";
            public static readonly string LastScreenCaptureAppsSyncedOn = "LastScreenCaptureAppsSyncedOn";
        }
        /// <summary>
        /// Because AppVersion is a float, versions compare as numbers: 1.10 equals 1.1 and sorts
        /// below 1.2, whereas dotted version strings would treat 1.10 as the higher one.
        /// </summary>
        public float AppVersion { get; set; }
        public Boolean IsDeviceEnabled { get; set; }
        /// <summary>
        /// The dates here are stored as plain strings, so their format, and any parsing or
        /// comparing, is left to whoever reads or writes them.
        /// </summary>
        public string DeviceConnectedToServerOn { get; set; }
        public string LastDataUploadDate { get; set; }
        public string LastDataDownloadDate { get; set; }
        public Boolean IsLocalMacAddressUpdated { get; set; }
        public int ServerMacAddressUpdateStatus { get; set; }
        public Boolean HDMI_VGA_Enabled { get; set; }
        public int Max_Screen_Size { get; set; }
        public string LastPlayerParamsSyncedOn { get; set; }
        public string LastLiveStreamSyncedOn { get; set; }
        public string LastScreenCaptureAppsSyncedOn { get; set; }
    }
}
