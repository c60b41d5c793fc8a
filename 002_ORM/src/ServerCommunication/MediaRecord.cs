/*
 * Holds one media item's data as public fields, along with static string keys that name each of
 * those fields.
 */
using System;

namespace PELRARA
{
    class MediaRecord
    {
        public int id;
        public string title;
        public string token;
        public string thumbname;
        public string filePath;
        public string key;
        public bool enabled;
        public int PackageID;

        /// <summary>
        /// Both durations start at 0, while reviewCount starts at -1, so a record whose count was
        /// never assigned differs from one holding zero.
        /// </summary>
        public int completedDuration = 0;
        public int totalDuration = 0;
        public int reviewCount = -1;
        /// <summary>
        /// The static readonly keys are shared by all records and cannot be reassigned after type
        /// initialization.
        /// </summary>
        public static readonly String ID = "ID";
        public static readonly String FILENAME = "filename";
        public static readonly String NAME = "name";
        public static readonly String THUMBNAME = "thumbname";
        public static readonly String KEY = "key";
        public static readonly String TOKEN = "token";
        public static readonly String ENABLED = "enabled";
        public static readonly String TOTAL_DURATION = "TotalDuration";
        public static readonly String COMPLETED_DURATION = "CompletedDuration";
        public static readonly String REVIEW_COUNT = "ReviewCount";
        public static readonly String Package_ID = "PackageID";
    }
}
