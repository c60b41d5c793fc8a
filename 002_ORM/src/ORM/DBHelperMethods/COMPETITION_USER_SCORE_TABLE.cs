namespace PELRARA
{
    /// <summary>
    /// Row shape for a stored test score, keyed to a test by TestID and to a student by
    /// StudentLoginID; the COLUMN_NAMES values equal the property names.
    /// </summary>
    class TESTS_SCORES_TABLE
    {
        public int ID { get; set; }
        public int TestID { get; set; }
        public string StudentLoginID { get; set; }
        public float Score { get; set; }
        /// <summary>
        /// Stored as an int, as is IsSubmittedToServer. TestTakenDateTime is a string, so its
        /// format is whatever the writer uses.
        /// </summary>
        public int TEST_MODE { get; set; }
        public string TestTakenDateTime { get; set; }
        public int IsSubmittedToServer { get; set; }
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string TestID = "TestID";
            public static readonly string StudentLoginID = "StudentLoginID";
            public static readonly string Score = "Score";
            public static readonly string TEST_MODE = "TEST_MODE";
            public static readonly string TestTakenDateTime = "TestTakenDateTime";
            public static readonly string IsSubmittedToServer = "IsSubmittedToServer";
        }
    }
}
