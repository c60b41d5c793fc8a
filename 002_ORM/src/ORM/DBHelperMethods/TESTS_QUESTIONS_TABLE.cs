namespace PELRARA
{
    /// <summary>
    /// Row shape for a question within a test: its number, the user's answer text and value, an int
    /// Status and the owning TestID. TestID has the same column name as in TESTS_SCORES_TABLE, and
    /// the COLUMN_NAMES entries equal the property names.
    /// </summary>
    class QUESTIONS_TABLE
    {
        public int ID { get; set; }

        public string Question { get; set; }

        public int QuestionNumber { get; set; }

        public string UserAnswer { get; set; }

        public string UserAnswerValue { get; set; }

        public int Status { get; set; }

        public int TestID { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";

            public static readonly string Question = "Question";

            public static readonly string QuestionNumber = "QuestionNumber";

            public static readonly string UserAnswer = "UserAnswer";

            public static readonly string UserAnswerValue = "UserAnswerValue";

            public static readonly string Status = "Status";

            public static readonly string TestID = "TestID";
        }
    }
}
