using System.Configuration;
using System.IO;
using Newtonsoft.Json.Linq;
using zenmelor.decrypter.utils;

namespace zenmelor.decrypter
{
    /// <summary>
    /// Offline licence check of a package: the package's pkginfo file (name from app.config key PkgInfo, AES with
    /// the common key like the package's licence file) holds the JSON
    /// {studentInfo{name,emailId,contactNumber}, deviceInfo{brand,model,os,macAddress}, securityInfo{token,secretKey}}.
    /// </summary>
    public class OfflineTokenVerification : java.lang.Object
    {
        private readonly string pkgInfoFileName;

        /// <summary>The pkginfo file name from app.config (PkgInfo).</summary>
        public OfflineTokenVerification() : this(ConfigurationManager.AppSettings.Get("PkgInfo")) { }

        public OfflineTokenVerification(string pkgInfoFileName)
        {
            this.pkgInfoFileName = pkgInfoFileName;
        }

        /// <summary>
        /// The package's pkginfo JSON when its token equals <paramref name="token"/> and its MAC (dashes removed)
        /// equals <paramref name="mac"/>; "" otherwise (no file, unreadable, blank arguments, a mismatch).
        /// </summary>
        public virtual string verifyToken(string pkgPath, string token, string mac)
        {
            if (pkgPath == null || pkgInfoFileName == null || pkgInfoFileName.Trim().Length == 0
                || token == null || token.Trim().Length == 0 || mac == null || mac.Trim().Length == 0)
                return "";
            try
            {
                java.io.File file = new java.io.File(Path.Combine(pkgPath, pkgInfoFileName));
                if (!file.exists() || !file.isFile() || file.length() <= 0L) return "";
                string json = Utils.commonDecryptionOfFile(file);
                if (json == null || json.Trim().Length == 0) return "";
                JObject info = JObject.Parse(json);
                string pkgToken = (string)info.SelectToken("securityInfo.token");
                string pkgMac = (string)info.SelectToken("deviceInfo.macAddress");
                if (pkgToken == null || pkgMac == null) return "";
                if (pkgToken.Equals(token) && pkgMac.Replace("-", "").Equals(mac))
                    return json;
            }
            catch (System.Exception e) when (e is Newtonsoft.Json.JsonException || e is System.InvalidCastException
                                              || e is System.ArgumentException || e is IOException)
            {
                Constants.lastError = e.Message;
            }
            return "";
        }
    }
}
