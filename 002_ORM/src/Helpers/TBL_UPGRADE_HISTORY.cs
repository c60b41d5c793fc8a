namespace SHIELD.Helpers
{
    class TBL_UPGRADE_HISTORY
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string PackageID = "PackageID";
            public static readonly string UpgradedOn = "UpgradedOn";
            public static readonly string media = "media";
            public static readonly string mediaUpgrade = "mediaUpgrade";
            public static readonly string Tests = "Tests";
            public static readonly string TestsUpgrade = "TestsUpgrade";
            public static readonly string Hierarchy = "Hierarchy";
            public static readonly string HierarchyUpgrade = "HierarchyUpgrade";
            public static readonly string QuestionBank = "QuestionBank";
            public static readonly string QuestionBankUpgrade = "QuestionBankUpgrade";
        }
    }
}
