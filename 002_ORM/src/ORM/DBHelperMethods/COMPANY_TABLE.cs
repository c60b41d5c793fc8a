namespace PELRARA
{
    /// <summary>
    /// Row shape for a company with an ID and a Name, plus COLUMN_NAMES strings equal to the
    /// property names.
    /// </summary>
    class COMPANY_TABLE
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public static class COLUMN_NAMES
        {
            public static readonly string ID = "ID";
            public static readonly string Name = "Name";
        }
    }
}
