namespace SHIELD.Helpers
{
    class TBL_LIVE_STREAM
    {
        public static class COLUMN_NAMES
        {
            public static readonly string liveId = "liveId";
            public static readonly string subject = "subject";
            public static readonly string description = "description";
            public static readonly string date = "date";
            public static readonly string timeFrom = "timeFrom";
            public static readonly string timeTo = "timeTo";
            public static readonly string sourceProvider = "sourceProvider";
            public static readonly string liveUrl = "liveUrl";
            public static readonly string status = "status";
            public static readonly string playerUrl = "playerUrl";
            public static readonly string pId = "pId";
        }
    }
}
