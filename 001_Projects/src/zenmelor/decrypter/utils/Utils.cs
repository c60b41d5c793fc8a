/*
 * Encrypts and decrypts text with AES under one key built from the hex string in Constants,
 * rebuilding the key and cipher on every call. The byte-based encrypt and decrypt methods are the
 * core. The file variant reads raw bytes before decrypting. The mac variants wrap the core by
 * XOR-ing a string's characters over the leading cipher bytes, and the matching decrypt undoes
 * that before decrypting. Failures are printed and turned into empty or null results rather than
 * thrown.
 */
using System;

namespace zenmelor.decrypter.utils
{
    public class Utils : java.lang.Object
    {
        public Utils() { }

        /// <summary>
        /// Always returns null, whatever the input.
        /// </summary>
        [Obsolete]
        public static String commonDecryptionFromString(String str)
        {
            return null;
        }

        public static String commonDecryptionFromBytes(byte[] encrypted)
        {
            try
            {
                java.lang.System.@out.println(encrypted.Length);
                // The key bytes come from reading the hex constant as a number; every method here
                // derives them the same way, so encryption and decryption get the same key.
                byte[] raw = new java.math.BigInteger(Constants.COMMON_SEC_KEY_STR, 16).toByteArray();
                javax.crypto.spec.SecretKeySpec skeySpec = new javax.crypto.spec.SecretKeySpec(raw, "AES");
                // Plain "AES" takes the provider's default mode and padding, so both directions
                // must name the same transformation to match.
                javax.crypto.Cipher cipher = javax.crypto.Cipher.getInstance("AES");
                cipher.init(javax.crypto.Cipher.DECRYPT_MODE, skeySpec);
                byte[] decrypted = cipher.doFinal(encrypted);
                // Decodes with the default charset, the counterpart of the getBytes call used when
                // encrypting.
                return java.lang.String.newhelper(decrypted);
            }
            catch (java.security.NoSuchAlgorithmException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.NoSuchPaddingException e)
            {
                e.printStackTrace();
            }
            catch (java.security.InvalidKeyException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.IllegalBlockSizeException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.BadPaddingException e)
            {
                e.printStackTrace();
            }

            // Reached only after a caught exception, so callers get "" for a wrong key, bad
            // padding or input whose length is not a whole number of blocks.
            return "";

        }


        public static String commonDecryptionOfFile(java.io.File file)
        {
            try
            {
                java.io.FileInputStream fis = new java.io.FileInputStream(file);
                // The whole file is treated as one ciphertext, and its length is cast to int, so
                // the file must fit in a single array.
                byte[] bytes = new byte[(int)file.length()];
                fis.read(bytes);
                fis.close();

                byte[] raw = new java.math.BigInteger(Constants.COMMON_SEC_KEY_STR, 16).toByteArray();
                javax.crypto.spec.SecretKeySpec skeySpec = new javax.crypto.spec.SecretKeySpec(raw, "AES");
                javax.crypto.Cipher cipher = javax.crypto.Cipher.getInstance("AES");
                cipher.init(javax.crypto.Cipher.DECRYPT_MODE, skeySpec);
                byte[] decrypted = cipher.doFinal(bytes);
                return java.lang.String.newhelper(decrypted);
            }
            catch (java.io.FileNotFoundException e)
            {
                e.printStackTrace();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
            catch (java.security.NoSuchAlgorithmException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.NoSuchPaddingException e)
            {
                e.printStackTrace();
            }
            catch (java.security.InvalidKeyException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.IllegalBlockSizeException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.BadPaddingException e)
            {
                e.printStackTrace();
            }
            // As in the byte-based method, "" is returned after any caught failure, including a
            // missing file.
            return "";
        }

        /// <summary>The bytes of a hex key, two digits a byte: leading zero bytes kept, no sign byte added.</summary>
        public static byte[] keyBytes(String hexKey)
        {
            // Example: "0A1B" gives {0x0A, 0x1B}; an odd-length string drops its last digit,
            // because the length is halved with integer division.
            byte[] key = new byte[hexKey.Length / 2];
            for (int i = 0; i < key.Length; i++)
                key[i] = Convert.ToByte(hexKey.Substring(i * 2, 2), 16);
            return key;
        }

        /// <summary>
        /// Always returns null, whatever the input.
        /// </summary>
        [Obsolete]
        public static String commonEncryptionToString(String str)
        {
            return null;
        }

        public static byte[] commonEncryptionToBytes(String str)
        {
            // Stays null if any cipher step throws, so callers must check for null before using
            // the result.
            byte[] encrypted = null;
            byte[] raw = new java.math.BigInteger(Constants.COMMON_SEC_KEY_STR, 16).toByteArray();
            javax.crypto.spec.SecretKeySpec skeySpec = new javax.crypto.spec.SecretKeySpec(raw, "AES");
            try
            {
                javax.crypto.Cipher cipher = javax.crypto.Cipher.getInstance("AES");
                cipher.init(javax.crypto.Cipher.ENCRYPT_MODE, skeySpec);
                encrypted = cipher.doFinal(java.lang.String.instancehelper_getBytes(str));
                java.lang.System.@out.println("encryptedByte.length: " + encrypted.Length);
            }
            catch (java.security.NoSuchAlgorithmException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.NoSuchPaddingException e)
            {
                e.printStackTrace();
            }
            catch (java.security.InvalidKeyException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.IllegalBlockSizeException e)
            {
                e.printStackTrace();
            }
            catch (javax.crypto.BadPaddingException e)
            {
                e.printStackTrace();
            }

            return encrypted;
        }


        public static byte[] commonEncryptionWithMac(String str,
                String macAddress)
        {
            byte[] encrypted = commonEncryptionToBytes(str);
            // A null or blank mac, or a failed encryption, gives null; a whitespace-only mac is
            // rejected by the Trim test.
            if (encrypted != null && macAddress != null
                    && encrypted.Length > 0 && macAddress.Trim().Length > 0)
            {
                // Only the first min(mac length, cipher length) bytes change. Each char is XOR-ed
                // and cut to its low 8 bits, so cipher byte 0x10 with '4' (0x34) gives 0x24.
                for (int i = 0; i < macAddress.Length && i < encrypted.Length; i++)
                {
                    encrypted[i] = (byte)(encrypted[i] ^ macAddress[i]);
                }
                return encrypted;
            }
            return null;
        }

        public static String commonDecryptionWithMac(byte[] encrypted,
                String macAddress)
        {
            if (encrypted != null && macAddress != null
                    && encrypted.Length > 0 && macAddress.Trim().Length > 0)
            {
                // XOR undoes itself, so the same loop restores the cipher bytes; it writes into
                // the caller's array, which stays altered after the call.
                for (int i = 0; i < macAddress.Length && i < encrypted.Length; i++)
                {
                    encrypted[i] = (byte)(encrypted[i] ^ macAddress[i]);
                }
                return commonDecryptionFromBytes(encrypted);
            }
            // Null or blank input gives "", the same value a failed decryption returns.
            return "";
        }

        public static void main(String[] args)
        {
            String strTarget = "Hello";
            String mac = "4C4C4544-0056-4C10-8054-C3C04F385231";

            // Round trips "Hello" first plainly and then through the mac layer, printing each
            // decrypted result.
            byte[] encrypted = commonEncryptionToBytes(strTarget);
            java.lang.System.@out.println("Decrypted: "
                    + commonDecryptionFromBytes(encrypted));

            encrypted = commonEncryptionWithMac(strTarget, mac);
            java.lang.System.@out.println("DecryptedWithMac: "
                    + commonDecryptionWithMac(encrypted, mac));

        }
    }
}
