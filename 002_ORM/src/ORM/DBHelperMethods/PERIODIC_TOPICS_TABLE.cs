namespace PELRARA
{
    /// <summary>
    /// Row shape for a topic. It keeps both CompetitionID and SubjectID, so both parent IDs are on
    /// the row itself. TABLE_NAME reuses DB_Helper's constant, and the marks are strings.
    /// </summary>
    class TOPICS_TABLE
    {
        public const string TABLE_NAME = DB_Helper.sTOPICS_TABLE;

        public int ID { get; set; }
        public string Name { get; set; }
        public int CompetitionID { get; set; }
        public int SubjectID { get; set; }
        public string AttemptedMarks { get; set; }
        public string MarksGained { get; set; }
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string CompetitionID = "CompetitionID";
            public static readonly string SubjectID = "SubjectID";
            public static readonly string AttemptedMarks = "AttemptedMarks";
            public static readonly string MarksGained = "MarksGained";
        }
    }
}
