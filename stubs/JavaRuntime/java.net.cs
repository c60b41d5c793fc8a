// Replacement of the Java runtime (java.net) for the translated decrypter and the program: form encoding only.
namespace java.net
{
    public static class URLEncoder
    {
        /// <summary>application/x-www-form-urlencoded in the platform default charset (deprecated in Java).</summary>
        public static string encode(string s) => Encode(s, System.Text.Encoding.Default);

        /// <summary>Letters, digits and ".-*_" stay, a space becomes '+', every other char is %XX of its bytes in enc.</summary>
        public static string encode(string s, string enc)
        {
            if (enc == null) throw new java.lang.NullPointerException();
            System.Text.Encoding encoding;
            try { encoding = System.Text.Encoding.GetEncoding(enc); }
            catch (System.ArgumentException e) { throw new java.io.UnsupportedEncodingException(enc, e); }
            return Encode(s, encoding);
        }

        private static bool Unchanged(char c) =>
            c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c >= '0' && c <= '9' || c == '.' || c == '-' || c == '*' || c == '_';

        private static string Encode(string s, System.Text.Encoding encoding)
        {
            if (s == null) throw new java.lang.NullPointerException();
            var sb = new System.Text.StringBuilder(s.Length);
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (Unchanged(c)) { sb.Append(c); i++; continue; }
                if (c == ' ') { sb.Append('+'); i++; continue; }
                int start = i;
                while (i < s.Length && !Unchanged(s[i]) && s[i] != ' ') i++;
                foreach (byte b in encoding.GetBytes(s.Substring(start, i - start)))
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
