namespace PELRARA
{
    /// <summary>
    /// One option of a question, linked by QuestionID. Besides its text Value, an option can carry
    /// an ImagePath, and IsOptionImage is a separate bool column; column names equal the property
    /// names.
    /// </summary>
    class QUESTION_OPTIONS_TABLE
    {
        public int Id { get; set; }

        public int QuestionID { get; set; }

        public string Value { get; set; }

        public bool IsOptionImage { get; set; }

        public string ImagePath { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string Id = "Id";

            public static readonly string QuestionID = "QuestionID";

            public static readonly string Value = "Value";

            public static readonly string IsOptionImage = "IsOptionImage";

            public static readonly string ImagePath = "ImagePath";
        }
    }
}
