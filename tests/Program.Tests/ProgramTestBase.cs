using System;
using System.IO;
using System.Reflection;
using PELRARA;
using Xunit;

// The program keeps its state in statics (DB_Helper's singleton, ConvertAndAdd): no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Gives each test a database of its own: DB_Helper's LocalApplicationData folder (and the database paths made from
    /// it) point at a new temporary folder, removed afterwards; the user's database is never touched.
    /// </summary>
    public abstract class ProgramTestBase : IDisposable
    {
        protected readonly string DataHome = Path.Combine(Path.GetTempPath(), "shield-tests-" + Guid.NewGuid().ToString("N"));

        protected ProgramTestBase()
        {
            Directory.CreateDirectory(DataHome);
            ResetDatabaseHelper();
            SetPath("localAppData", DataHome);
            SetPath("DB_NAME", Path.Combine(DataHome, "ispw_SHIELD.db"));
            SetPath("ispw_DB", Path.Combine(DataHome, "ispw.db"));
            SetPath("SHIELD_METADATA_DB", Path.Combine(DataHome, "SHIELD_METADATA.db"));
        }

        static void SetPath(string field, string path) =>
            typeof(DB_Helper).GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, path);

        /// <summary>Drops the singleton: the next DB_Helper.getInstance() opens (or creates) the database anew.</summary>
        protected static void ResetDatabaseHelper() =>
            typeof(DB_Helper).GetField("dbHelper", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

        public virtual void Dispose()
        {
            ResetDatabaseHelper();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(DataHome, true); } catch (IOException) { }
        }
    }
}
