using System.Diagnostics;
using System.IO;
using PELRARA;
using SHIELD.Helpers;
using Xunit;

namespace Program.Tests
{
    public class DeleteFileTests : ProgramTestBase
    {
        // Troubleshoot (Adapter.DeleteDatabase) starts "DeleteFile.exe <AppDisplayName>" as SHIELD shuts down: the database
        // goes once the program named SHIELD has exited, not before. Mono's LocalApplicationData is $XDG_DATA_HOME.
        [Fact]
        public void DeletesTheDatabaseOnceShieldHasExited()
        {
            DB_Helper.getInstance();
            ResetDatabaseHelper();
            Assert.True(File.Exists(DB_Helper.DB_NAME));
            string shield = Path.Combine(DataHome, "SHIELD");
            File.Copy("/bin/sleep", shield);
            using var running = Process.Start(shield, "60");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppContext.BaseDirectory, "DeleteFile.exe") + "\" " + AppSettings.GetValueForKey("App2.config", "AppDisplayName")) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_DATA_HOME"] = DataHome;
            using var deleteFile = Process.Start(start);
            try
            {
                Assert.False(deleteFile.WaitForExit(1500));
                Assert.True(File.Exists(DB_Helper.DB_NAME));
            }
            finally { running.Kill(); }
            Assert.True(deleteFile.WaitForExit(10000));
            Assert.Equal(0, deleteFile.ExitCode);
            Assert.False(File.Exists(DB_Helper.DB_NAME));
        }
    }
}
