namespace PELRARA
{
    /// <summary>
    /// Copy outcome for one package, read by CopyStatusDialog. Unlike the other row classes it uses
    /// public fields and a constructor, and its column names differ from the field names:
    /// packageName maps to "Name" and packagePath to "Path".
    /// </summary>
    class CopyStatus
    {
        public string packageName;
        public string packagePath;
        public int status;
        public CopyStatus(string pkgName, string pkgPath, int status)
        {
            this.packageName = pkgName;
            this.packagePath = pkgPath;
            this.status = status;
        }
        public static class COLUMN_NAMES
        {
            public static readonly string PKG_NAME = "Name";
            public static readonly string PKG_PATH = "Path";
            public static readonly string STATUS = "Status";
        }
    }
}
