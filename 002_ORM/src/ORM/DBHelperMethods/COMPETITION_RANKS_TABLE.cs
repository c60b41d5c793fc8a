namespace PELRARA
{
    /// <summary>
    /// Row shape for a competition rank entry. TABLE_NAME reuses DB_Helper's constant, which must
    /// itself be const for this to compile, and each COLUMN_NAMES value equals its property name.
    /// </summary>
    class COMPETITION_RANKS_TABLE
    {
        public const string TABLE_NAME = DB_Helper.sCOMPETITION_RANKS_TABLE;

        public int ID { get; set; }
        public string Name { get; set; }
        public int NumOfParticipants { get; set; }
        public int Rank { get; set; }
        /// <summary>
        /// UpdatedOn is held as a float, not a date type.
        /// </summary>
        public float UpdatedOn { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
            public static readonly string NumOfParticipants = "NumOfParticipants";
            public static readonly string Rank = "Rank";
            public static readonly string UpdatedOn = "UpdatedOn";
        }
    }
}
