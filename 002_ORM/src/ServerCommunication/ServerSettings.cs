namespace SHIELD
{
    // The vendor's server address (one row of the server settings table).
    class ServerSettings
    {
        string ip;
        int port;

        public static class COLUMN_NAMES
        {
            public static readonly string IP_ADDRESS = "IPAddress";
            public static readonly string PORT = "Port";
        }

        public ServerSettings(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public string getIP()
        {
            return ip;
        }

        public int getPort()
        {
            return port;
        }
    }
}
