namespace PELRARA
{
    /// <summary>
    /// Row shape for a question-bank entry: text, scoring, timing, answer and explanation fields,
    /// an Enabled flag and PackageID. Each COLUMN_NAMES entry equals its property name, so adding a
    /// column means adding both the property and its name.
    /// </summary>
    class QUESTION_BANK_TABLE
    {
        public int ID { get; set; }

        public string Question { get; set; }

        public int Type { get; set; }

        public int DifficultyLevel { get; set; }

        public int Year { get; set; }

        /// <summary>
        /// MaxMarks and NegativeMarks are floats, so fractional marks fit.
        /// </summary>
        public float MaxMarks { get; set; }

        public float NegativeMarks { get; set; }

        public string Answer { get; set; }

        public string AnswerValue { get; set; }

        public float Duration { get; set; }

        /// <summary>
        /// The image flags are bool columns stored separately from their string paths, so a flag
        /// and its path are not tied together by the type.
        /// </summary>
        public bool IsQuestionImage { get; set; }

        public string ImagePath { get; set; }

        public bool AnswerExplanationHasImage { get; set; }

        public string AnswerExplanation { get; set; }

        public string AnswerExplanationImagePath { get; set; }

        public bool Enabled { get; set; }

        public int PackageID { get; set; }

        /// <summary>
        /// Listed in the same order as the properties above.
        /// </summary>
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";

            public static readonly string Question = "Question";

            public static readonly string Type = "Type";

            public static readonly string DifficultyLevel = "DifficultyLevel";

            public static readonly string Year = "Year";

            public static readonly string MaxMarks = "MaxMarks";

            public static readonly string NegativeMarks = "NegativeMarks";

            public static readonly string Answer = "Answer";

            public static readonly string AnswerValue = "AnswerValue";

            public static readonly string Duration = "Duration";

            public static readonly string IsQuestionImage = "IsQuestionImage";

            public static readonly string ImagePath = "ImagePath";

            public static readonly string AnswerExplanationHasImage = "AnswerExplanationHasImage";

            public static readonly string AnswerExplanation = "AnswerExplanation";

            public static readonly string AnswerExplanationImagePath = "AnswerExplanationImagePath";

            public static readonly string Enabled = "Enabled";

            public static readonly string PackageID = "PackageID";
        }
    }
}
