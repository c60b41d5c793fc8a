/*
 * Maps a package-path row: COLUMN_NAMES gives the Id and Path column names, and an instance holds
 * one row's values.
 */
namespace PELRARA
{
    class TBL_PACKAGE_PATHS
    {
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "Id";
            public static readonly string PATH = "Path";
        }
        
        public string Path { get; set; }
        public int Id { get; set; }   
    }
}
