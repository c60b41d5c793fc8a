namespace PELRARA
{
    /// <summary>
    /// Row shape for a test: name, Path, status and pause state, remaining time, score and counts.
    /// Score is a float while TotalMarks and AttemptedCount are ints, so a fractional score sits
    /// beside whole-number totals. The COLUMN_NAMES entries equal the property names.
    /// </summary>
    class TESTS_TABLE
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// PausedState and RemainingTime are plain ints stored alongside Status.
        /// </summary>
        public int PausedState { get; set; }

        public int RemainingTime { get; set; }

        public float Score { get; set; }

        public int TotalMarks { get; set; }

        public int AttemptedCount { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";

            public static readonly string Name = "Name";

            public static readonly string Path = "Path";

            public static readonly string Status = "Status";

            public static readonly string PausedState = "PausedState";

            public static readonly string RemainingTime = "RemainingTime";

            public static readonly string Score = "Score";

            public static readonly string TotalMarks = "TotalMarks";

            public static readonly string AttemptedCount = "AttemptedCount";
        }
    }
}
