/*
 * Row model for a screen-capture apps table, with COLUMN_NAMES giving column strings that match
 * its two properties.
 */
using Microsoft.VisualBasic;

namespace SHIELD.Helpers
{
    class TBL_SCREEN_CAPTURE_APPS
    {
        public static class COLUMN_NAMES
        {
            public static readonly string Id = "Id";
            public static readonly string AppName = "AppName";
        }
        public int Id { get; set; }
        public string AppName { get; set; }
    }
}
