namespace PELRARA
{
    /// <summary>
    /// Places one question under company, competition, subject, topic and sub-topic by int IDs.
    /// These column names match the link properties of the other table classes, such as CompanyID
    /// in COMPETITION_TABLE and TopicID in SUB_TOPICS_TABLE.
    /// </summary>
    class HIERARCHY_TABLE
    {
        public int ID { get; set; }

        public int QuestionID { get; set; }

        public int CompanyID { get; set; }

        public int CompetitionID { get; set; }

        public int SubjectID { get; set; }

        public int TopicID { get; set; }

        public int SubTopicID { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";

            public static readonly string QuestionID = "QuestionID";

            public static readonly string CompanyID = "CompanyID";

            public static readonly string CompetitionID = "CompetitionID";

            public static readonly string SubjectID = "SubjectID";

            public static readonly string TopicID = "TopicID";

            public static readonly string SubTopicID = "SubTopicID";
        }
    }
}
