/*
 * Holds the database file open through a static stream and reads single values from the
 * appSettings section of a named config file. Each helper turns any failure into a plain result
 * (false or an empty string) instead of throwing.
 */
using System;
using System.Configuration;
using System.IO;

namespace SHIELD.Helpers
{
    public class AppSettings
    {
        static FileStream PropLockDb { get; set; }
        public static Boolean LockDb(String dbPath)
        {
            try
            {
                // The stream stays open for the life of the process. It shares read and write but
                // not delete, so other processes can use the file but can't delete it while it is
                // held.
                PropLockDb = new FileStream(dbPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or a sharing conflict, leaves no stream held
                // and reports false.
                PropLockDb = null;
                return false;
            }
        }
        public static String GetValueForKey(String FileName, String Key)
        {
            String _Value = "";
            try
            {
                var configMap = new ExeConfigurationFileMap();
                // A name that doesn't resolve as given is looked up in the application base
                // directory. For example, "app.config" becomes BaseDirectory\app.config.
                if (!File.Exists(FileName))
                {
                    configMap.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                }
                else
                    configMap.ExeConfigFilename = FileName;

                var config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);

                var section = (AppSettingsSection)config.GetSection("appSettings");
                var key = section.Settings[Key];
                // A missing key makes key null, so this line throws and the catch returns "". A
                // missing file or section ends the same way.
                _Value = key.Value;
            }
            catch (Exception)
            {
                _Value = "";
            }
            return _Value;
        }


    }
}
