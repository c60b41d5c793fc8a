using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PELRARA;

namespace SHIELD.Helpers
{
    // Finds and closes running screen-recording / video-capturing programs, named in the
    // TBL_SCREEN_CAPTURE_APPS table (synced from the server by SyncData.GetScreenCaptureApps).
    static class CheckvideoForCapturingApps
    {
        private static readonly object sync = new object();
        private static List<string> apps;   // names from the table, read once until clearApps()

        // Forgets the names read from the table, so that the next check reads it again.
        public static void clearApps()
        {
            lock (sync)
            {
                apps = null;
            }
        }

        // Running processes whose name is in the table, by process name.
        public static Dictionary<string, Process> checkVideoRecorders()
        {
            Dictionary<string, Process> found = new Dictionary<string, Process>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            lock (sync)
            {
                if (apps == null)
                    apps = DB_Helper.getInstance().getScreenCaptureApps() ?? new List<string>();
                foreach (string app in apps)
                {
                    string name = NormalizeName(app);
                    if (name != "")
                        names.Add(name);
                }
            }
            if (names.Count == 0)
                return found;

            foreach (Process process in Process.GetProcesses())
            {
                string processName;
                try
                {
                    processName = process.ProcessName;
                }
                catch (Exception)
                {
                    continue;   // exited meanwhile
                }
                if (names.Contains(processName) && !found.ContainsKey(processName))
                    found.Add(processName, process);
            }
            return found;
        }

        // Kills the given programs (every running process of each name); returns the names of
        // those still running afterwards.
        public static List<string> KillVideoRecordersProcess(Dictionary<string, Process> recorders)
        {
            List<string> notClosed = new List<string>();
            if (recorders == null)
                return notClosed;

            foreach (KeyValuePair<string, Process> recorder in recorders)
            {
                List<Process> processes = new List<Process>();
                if (recorder.Value != null)
                    processes.Add(recorder.Value);
                try
                {
                    processes.AddRange(Process.GetProcessesByName(recorder.Key));
                }
                catch (Exception)
                {
                }

                foreach (Process process in processes)
                {
                    try
                    {
                        if (!process.HasExited)
                        {
                            process.Kill();
                            process.WaitForExit(5000);
                        }
                    }
                    catch (Exception)
                    {
                        // access denied or already gone: judged below
                    }
                }

                bool stillRunning = false;
                foreach (Process process in processes)
                {
                    try
                    {
                        process.Refresh();
                        if (!process.HasExited)
                            stillRunning = true;
                    }
                    catch (InvalidOperationException)
                    {
                        // no process is associated any more: it has gone
                    }
                    catch (Exception)
                    {
                        stillRunning = true;    // cannot be inspected, so not known to be closed
                    }
                }
                if (stillRunning)
                    notClosed.Add(recorder.Key);
            }
            return notClosed;
        }

        // "OBS64.exe" or "C:\...\obs64.exe" -> "OBS64" (process names have no folder or ".exe").
        private static string NormalizeName(string appName)
        {
            if (appName == null)
                return "";
            string name = appName.Trim();
            try
            {
                name = Path.GetFileName(name);
            }
            catch (ArgumentException)
            {
            }
            if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - 4);
            return name.Trim();
        }
    }
}
