/*
 * Public fields describe one live session. The nullable date, sourceProvider and status stay null
 * when no value is given.
 */
namespace SHIELD.Helpers
{
    public class LiveStreamDetails
    {
        public string activationCode;
        public int liveId;
        public string subject;
        public string description;
        public long? date;
        public string timeFrom;
        public string timeTo;
        public int? sourceProvider;
        public string liveUrl;
        public int? status;
        public string playerUrl;
    }
}
