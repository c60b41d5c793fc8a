namespace PELRARA
{
    /// <summary>
    /// Row shape for a subscribed topic: an int ID and the Topic string, with matching column
    /// names.
    /// </summary>
    class GCM_SUBSCRIBED_TOPIC_TABLE
    {
        public int ID { get; set; }

        public string Topic { get; set; }

        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Topic = "Topic";
        }
    }
}
