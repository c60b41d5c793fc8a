namespace zenmelor.decrypter
{
    /// <summary>The package token being imported (singleton), with its activation key and security key.</summary>
    public class Token : java.lang.Object
    {
        private static readonly Token instance = new Token();

        private string token;
        private string activationKey;
        private string securityKey;

        private Token() { }

        public static Token getInstance() => instance;

        public virtual void setToken(string token) { this.token = token; }
        public virtual string getToken() => token;

        public virtual void setActivationKey(string activationKey) { this.activationKey = activationKey; }
        public virtual string getActivationKey() => activationKey;

        public virtual void setSecurityKey(string securityKey) { this.securityKey = securityKey; }
        public virtual string getSecurityKey() => securityKey;
    }
}
