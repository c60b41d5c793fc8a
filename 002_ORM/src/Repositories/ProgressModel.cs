namespace SHIELD
{
    // One line of the learning/reading progress lists (competition, subject, topic, sub-topic, media type, file).
    class ProgressModel
    {
        public string pTitle { get; set; }
        public string pType { get; set; }
        public string pValue { get; set; }
        public string pComp_id { get; set; }
        public string pSub_id { get; set; }
        public string pTop_id { get; set; }
        public bool pHideToggler { get; set; }
    }
}
