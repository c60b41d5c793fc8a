/*
 * Holds token, key, activation and licence data tied to a package, with string keys for each
 * field, and offers one lazily created shared Token through getInstance.
 */
namespace PELRARA
{
    class Token
    {
        public int ID;
        public string token;
        /// <summary>
        /// Private, and reached only through setNewToken and getNewToken.
        /// </summary>
        string _NewToken;
        public string securityKey;
        public string activationCode;
        public int PackageID;

        public bool IsLicenseEnabled { get; set; }
        public string PkgDeviceConnectedToServerOn { get; set; }
        public static class COLUMN_NAMES
        {

            public static readonly string ID = "ID";
            public static readonly string TOKEN = "Token";
            public static readonly string SECURITY_KEY = "SecurityKey";
            public static readonly string ActivationCode = "ActivationCode";
            public static readonly string IsLicenseEnabled = "IsLicenseEnabled";
            public static readonly string PkgDeviceConnectedToServerOn = "PkgDeviceConnectedToServerOn";
            public static readonly string PackageID = "PackageID";

        }
        public void setNewToken(string newToken)
        {
            this._NewToken = newToken;
        }
        public string getNewToken()
        {
            return this._NewToken;
        }
        /// <summary>
        /// Callers can still use this public constructor to make Tokens separate from the shared
        /// one.
        /// </summary>
        public Token() { }

        static Token tokenObj;
        /// <summary>
        /// The first call creates the shared Token, and later calls return that same object.
        /// </summary>
        public static Token getInstance()
        {
            if (tokenObj == null)
                tokenObj = new Token();
            return tokenObj;
        }

    }
}
