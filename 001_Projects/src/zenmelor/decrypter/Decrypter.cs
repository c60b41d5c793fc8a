/*
 * Decrypts an AES-encrypted configuration file and reports the outcome on standard output. The
 * `main` method is a fixed-input driver: it hands hard-coded paths, a key string and a MAC-style
 * value to `DecryptAndPlay`, prints either the decrypted file's path or that object's error text,
 * and prints elapsed times. `getConfiguration` works on its own: it reads `<parent>/conf`,
 * decrypts it with a key derived by `Utils.keyBytes`, and returns the plaintext as a string.
 */
using System;
using System.IO;
using System.Text;

namespace zenmelor.decrypter
{
    /// <summary>
    /// Has no state; both working methods are static, so the constructor is never needed to use
    /// them.
    /// </summary>
    public class Decrypter : global::java.lang.Object
    {
        [IKVM.Attributes.LineNumberTable(31)]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Decrypter()
        {
        }

        /// <summary>
        /// Runs one decryption with literal inputs, so changing the source, destination, key or MAC
        /// value means editing the assignments below.
        /// </summary>
        [IKVM.Attributes.LineNumberTable(new byte[] {
        159, 179, 102, 102, 102, 134, 140, 143, 104, 113, 
        109, 159, 17, 100, 113, 98, 111, 49, 197, 207, 
        191, 14})]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void main(global::System.String[] args)
        {
            global::System.String filePath = "/home/jdoe/Desktop/conf";
            global::System.String securityKey = "SECRET_KEY_PLACEHOLDER";
            global::System.String macAddress = "00:00:5e:00:53:01";
            global::System.String destFilePath = "/home/jdoe/Desktop/conf2.txt";
            // Two timers run: `startTime` also covers building `DecryptAndPlay`, while
            // `decryptStartTime` brackets only the `decryptFile` call.
            long startTime = global::java.util.Calendar.getInstance().getTimeInMillis();
            global::java.lang.System.@out.println("Decrypter.main() Started decrypting.");
            global::zenmelor.decrypter.DecryptAndPlay decryptAndPlay = new global::zenmelor.decrypter.DecryptAndPlay(filePath);
            long decryptStartTime = global::java.util.Calendar.getInstance(global::java.util.Locale.getDefault()).getTimeInMillis();
            // The MAC value is passed for both of the last two parameters, and a null result means
            // failure, with the reason read through `getError`.
            global::java.io.File file = decryptAndPlay.decryptFile(destFilePath, securityKey, macAddress, macAddress);
            global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("time taken to decrypt: " ).append(global::java.util.Calendar.getInstance(global::java.util.Locale.getDefault()).getTimeInMillis() - decryptStartTime).toString());
            if (file == null)
            {
                global::java.lang.System.@out.println(decryptAndPlay.getError());
            }
            else
            {
                global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("Decrypted File path" ).append(file.getAbsolutePath()).toString());
            }
            global::java.lang.System.@out.println("Decrypter.main() Done decrypting.");
            // Prints total milliseconds since `startTime`, so this figure is always at least the
            // decrypt-only time printed earlier.
            global::java.lang.System.@out.println(new global::java.lang.StringBuilder().append("Time taken to decrypt is: " ).append(global::java.util.Calendar.getInstance().getTimeInMillis() - startTime).toString());
        }

        /// <summary>
        /// Returns the decrypted text of `parent + "/conf"`, or an empty string when any of the
        /// caught exceptions occurs.
        /// </summary>
        [IKVM.Attributes.LineNumberTable(new byte[] {
        18, 191, 6, 135, 109, 104, 134, 110, 141, 108, 
        106, 106, 137, 127, 82, 98, 105, 98, 105, 98, 
        105, 98, 105, 98, 105, 98, 105, 98, 135})]
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static global::System.String getConfiguration(global::System.String parent, global::System.String secretKeyStr)
        {
            // `String.valueOf` turns a null `parent` into "null", so a null argument makes the
            // path "null/conf" rather than throwing here.
            global::java.io.File file = new global::java.io.File(new global::java.lang.StringBuilder().append(global::java.lang.String.valueOf((object)parent)).append("/conf").toString());
            //Decrypting the configuration file
            try
            {
                var inputS = new global::java.io.FileInputStream(file);
                // Sizes the buffer to the whole file and fills it with a single `read` call, and
                // the stream is closed before decryption starts.
                var keyBytes = new byte[(int) file.length()];
                inputS.read(keyBytes);
                inputS.close();
                // AES accepts only 16, 24 or 32 key bytes; any other length makes `init` throw
                // `InvalidKeyException`, which is caught below.
                byte[] key = global::zenmelor.decrypter.utils.Utils.keyBytes(secretKeyStr);
                global::javax.crypto.spec.SecretKeySpec secretKeyS = new global::javax.crypto.spec.SecretKeySpec(key, "AES");
                // The plain "AES" name uses the provider's default mode and padding, so the file
                // must have been encrypted with that same default.
                global::javax.crypto.Cipher cipher = global::javax.crypto.Cipher.getInstance("AES");
                cipher.init(global::javax.crypto.Cipher.DECRYPT_MODE, secretKeyS);
                // Decrypts the entire buffer in one step; a wrong key or a damaged file usually
                // surfaces here as `BadPaddingException` or `IllegalBlockSizeException`.
                var configByte = cipher.doFinal(keyBytes);
                var s = global::java.lang.String.newhelper(configByte);
                return s;
            }
            catch (global::java.io.FileNotFoundException fileNotFoundException)
            {
                // Each handler only prints the stack trace and then falls through to the
                // empty-string return.
                global::java.io.FileNotFoundException ex = fileNotFoundException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex);
            }
            catch (global::java.io.IOException ioException)
            {
                global::java.io.IOException ex2 = ioException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex2);
            }
            catch (global::java.security.NoSuchAlgorithmException noSuchAlgorithmException)
            {
                global::java.security.NoSuchAlgorithmException ex3 = noSuchAlgorithmException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex3);
            }
            catch (global::javax.crypto.NoSuchPaddingException noSuchPaddingException)
            {
                global::javax.crypto.NoSuchPaddingException ex4 = noSuchPaddingException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex4);
            }
            catch (global::java.security.InvalidKeyException invalidKeyException)
            {
                global::java.security.InvalidKeyException ex5 = invalidKeyException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex5);
            }
            catch (global::javax.crypto.IllegalBlockSizeException illegalBlockSizeException)
            {
                global::javax.crypto.IllegalBlockSizeException ex6 = illegalBlockSizeException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex6);
            }
            catch (global::javax.crypto.BadPaddingException badPaddingException)
            {
                global::javax.crypto.BadPaddingException ex7 = badPaddingException;
                global::java.lang.Throwable.instancehelper_printStackTrace(ex7);
            }
            // An empty result looks the same for a failure and for a file that decrypts to
            // nothing, and exceptions not listed above propagate to the caller.
            return "";
        }
    }
}
