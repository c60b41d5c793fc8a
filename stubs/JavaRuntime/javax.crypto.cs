// Replacement of the Java runtime (java.security, javax.crypto, javax.crypto.spec) for the translated decrypter: "AES" (AES/ECB/PKCS5Padding) over System.Security.Cryptography.
namespace java.security
{
    public interface Key
    {
        string getAlgorithm();
        byte[] getEncoded();
    }

    public class GeneralSecurityException : java.lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class KeyException : GeneralSecurityException
    {
        public KeyException(string message) : base(message) { }
    }

    public class InvalidKeyException : KeyException
    {
        public InvalidKeyException(string message) : base(message) { }
    }
}

namespace javax.crypto
{
    public interface SecretKey : java.security.Key { }

    public class NoSuchPaddingException : java.security.GeneralSecurityException
    {
        public NoSuchPaddingException(string message) : base(message) { }
    }

    public class IllegalBlockSizeException : java.security.GeneralSecurityException
    {
        public IllegalBlockSizeException(string message) : base(message) { }
    }

    public class BadPaddingException : java.security.GeneralSecurityException
    {
        public BadPaddingException(string message) : base(message) { }
    }

    /// <summary>Java's Cipher for "AES" (= "AES/ECB/PKCS5Padding"); doFinal leaves it ready for the next message.</summary>
    public class Cipher
    {
        public const int ENCRYPT_MODE = 1;
        public const int DECRYPT_MODE = 2;
        private const int BlockSize = 16;

        private int mode;
        private byte[] key;

        private Cipher() { }

        public static Cipher getInstance(string transformation)
        {
            if (transformation == null) throw new java.security.NoSuchAlgorithmException("Null or empty transformation");
            string[] parts = transformation.Split('/');
            if (!parts[0].Equals("AES", System.StringComparison.OrdinalIgnoreCase) || (parts.Length != 1 && parts.Length != 3))
                throw new java.security.NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
            if (parts.Length == 3)
            {
                if (!parts[1].Equals("ECB", System.StringComparison.OrdinalIgnoreCase))
                    throw new java.security.NoSuchAlgorithmException("Cannot find any provider supporting " + transformation);
                if (!parts[2].Equals("PKCS5Padding", System.StringComparison.OrdinalIgnoreCase))
                    throw new NoSuchPaddingException("Unsupported padding " + parts[2]);
            }
            return new Cipher();
        }

        public void init(int opmode, java.security.Key key)
        {
            if (opmode != ENCRYPT_MODE && opmode != DECRYPT_MODE) throw new java.lang.IllegalArgumentException("Invalid operation mode");
            if (key == null || !"AES".Equals(key.getAlgorithm(), System.StringComparison.OrdinalIgnoreCase))
                throw new java.security.InvalidKeyException("Wrong algorithm: AES required");
            byte[] k = key.getEncoded();
            if (k == null) throw new java.security.InvalidKeyException("Key encoding must not be null");
            if (k.Length != 16 && k.Length != 24 && k.Length != 32)
                throw new java.security.InvalidKeyException("Invalid AES key length: " + k.Length + " bytes");
            this.key = k;
            mode = opmode;
        }

        public byte[] doFinal(byte[] input, int inputOffset, int inputLen)
        {
            if (input == null) throw new java.lang.IllegalArgumentException("Null input buffer");
            java.io.InputStream.CheckRange(input, inputOffset, inputLen);
            byte[] part = new byte[inputLen];
            System.Array.Copy(input, inputOffset, part, 0, inputLen);
            return doFinal(part);
        }

        public byte[] doFinal(byte[] input)
        {
            if (key == null) throw new java.lang.IllegalStateException("Cipher not initialized");
            if (input == null) throw new java.lang.IllegalArgumentException("Null input buffer");
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                aes.Mode = System.Security.Cryptography.CipherMode.ECB;
                aes.Padding = System.Security.Cryptography.PaddingMode.None;
                aes.Key = key;
                if (mode == ENCRYPT_MODE)
                {
                    int pad = BlockSize - input.Length % BlockSize;
                    byte[] padded = new byte[input.Length + pad];
                    System.Array.Copy(input, padded, input.Length);
                    for (int i = input.Length; i < padded.Length; i++) padded[i] = (byte)pad;
                    using (var enc = aes.CreateEncryptor()) return enc.TransformFinalBlock(padded, 0, padded.Length);
                }
                if (input.Length % BlockSize != 0)
                    throw new IllegalBlockSizeException("Input length must be multiple of 16 when decrypting with padded cipher");
                if (input.Length == 0) return new byte[0];
                byte[] plain;
                using (var dec = aes.CreateDecryptor()) plain = dec.TransformFinalBlock(input, 0, input.Length);
                int n = plain[plain.Length - 1];
                bool ok = n >= 1 && n <= BlockSize;
                for (int i = plain.Length - n; ok && i < plain.Length; i++) ok = plain[i] == n;
                if (!ok) throw new BadPaddingException("Given final block not properly padded. Such issues can arise if a bad key is used during decryption.");
                byte[] result = new byte[plain.Length - n];
                System.Array.Copy(plain, result, result.Length);
                return result;
            }
        }
    }
}

namespace javax.crypto.spec
{
    public class SecretKeySpec : SecretKey
    {
        private readonly byte[] key;
        private readonly string algorithm;

        public SecretKeySpec(byte[] key, string algorithm)
        {
            if (key == null || algorithm == null) throw new java.lang.IllegalArgumentException("Missing argument");
            if (key.Length == 0) throw new java.lang.IllegalArgumentException("Empty key");
            this.key = (byte[])key.Clone();
            this.algorithm = algorithm;
        }

        public string getAlgorithm() => algorithm;

        public byte[] getEncoded() => (byte[])key.Clone();
    }
}
