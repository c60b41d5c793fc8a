namespace zenmelor.decrypter
{
    /// <summary>A media file that ConvertAndAdd has bound to this device: its title, key (the MAC), path, thumbnail and token.</summary>
    public class MediaRecord : java.lang.Object
    {
        private string title;
        private string key;
        private string filePath;
        private string thumbname;
        private string token;

        public virtual void setTitle(string title) { this.title = title; }
        public virtual string getTitle() => title;

        public virtual void setKey(string key) { this.key = key; }
        public virtual string getKey() => key;

        public virtual void setFilePath(string filePath) { this.filePath = filePath; }
        public virtual string getFilePath() => filePath;

        public virtual void setThumbname(string thumbname) { this.thumbname = thumbname; }
        public virtual string getThumbname() => thumbname;

        public virtual void setToken(string token) { this.token = token; }
        public virtual string getToken() => token;
    }
}
