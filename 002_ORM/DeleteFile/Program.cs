// DeleteFile.exe <AppDisplayName>: started beside SHIELD.exe by its Troubleshoot (Adapter.DeleteDatabase) as it shuts down;
// waits until SHIELD.exe has exited, then deletes its database LocalApplicationData\ispw_<AppDisplayName>.db (DB_Helper.DB_NAME).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DeleteFile
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0) return 1;
            while (Process.GetProcessesByName("SHIELD").Length > 0) Thread.Sleep(200);
            // The name is passed unquoted: a name with spaces arrives in parts.
            string db = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ispw_" + string.Join(" ", args) + ".db");
            File.Delete(db);
            return 0;
        }
    }
}
