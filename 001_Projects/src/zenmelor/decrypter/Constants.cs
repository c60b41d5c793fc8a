namespace zenmelor.decrypter
{
    /// <summary>Constants shared by the decrypter classes.</summary>
    public static class Constants
    {
        /// <summary>
        /// Hex of the AES key common to all packages (licence, stream and pkginfo files, `*=/` headers, values
        /// kept in the database). Parsed with new BigInteger(s, 16).toByteArray(), so its first byte is 01..7F
        /// to give exactly 16 bytes. The vendor's key is not in the repository: this is this build's own key,
        /// and packages made with the vendor's key do not open with this build.
        /// </summary>
        public const string COMMON_SEC_KEY_STR = "330A67CCFB305CCA2B738EFD95EF3672";

        /// <summary>Size of the header before every block of an original `*=-` media file; skipped when re-encrypting.</summary>
        public const int FILE_HEADER_SIZE = 16;

        /// <summary>The message of the last exception the decrypter met.</summary>
        public static string lastError = "";
    }
}
