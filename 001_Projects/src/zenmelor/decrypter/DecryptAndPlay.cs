/*
 * Decrypts a file whose first three bytes mark its format, streaming it in chunks through AES into
 * a destination file. decryptFile checks the marker, reads a one-byte header length and a
 * ';'-separated header that gives the chunk size, then reads and decrypts each chunk separately,
 * XORing it first with the MAC address characters in one format. Failures return null and store a
 * code that getError reads back, and exception text goes into Constants.lastError.
 * cancelDecryption sets a flag that the read loop checks before each chunk, after which the
 * partial output is deleted.
 */
using System;
using System.Text;
using java.io;
using java.math;
using javax.crypto;
using javax.crypto.spec;
using zenmelor.decrypter.utils;


namespace zenmelor.decrypter
{
    /// <summary>
    /// Each instance is bound to one input path given to the constructor, and its error code and
    /// cancel flag belong to that instance, while INPUT_FILE_TYPE is static and so shared by all
    /// instances.
    /// </summary>
    public class DecryptAndPlay : java.lang.Object
    {
        private string filePath;
        private int error;
        /// <summary>
        /// Overwritten from the input path's extension at the start of every decryptFile call; the
        /// value "eml" turns on the key check and the trim of the last chunk.
        /// </summary>
        private static string INPUT_FILE_TYPE = "";
        private bool interruptDecryption = false;

        /// <summary>
        /// Takes the text after the last '.' of the absolute path, so "/music/track.eml" gives
        /// "eml"; with no dot LastIndexOf gives -1, the start index becomes 0 and the whole path is
        /// returned.
        /// </summary>
        static internal string getFileExtension(File f) {
            string fileName = f.getAbsolutePath();
            return fileName.Substring(fileName.LastIndexOf(".") + 1).Trim();
        }

        private void setError(int error) {
            this.error = error;
        }

        /// <summary>
        /// Removes only trailing characters with code &lt;= ' ' (spaces and control characters); st
        /// stays 0, so leading ones are kept, and an empty string comes back empty.
        /// </summary>
        private string trim(string str) {
            int len = str.Length;
            int st = 0;
            char[] val = str.ToCharArray();

            while ((st < len) && (val[len - 1] <= ' ')) {
                len--;
            }
            return str.Substring(st, len);
        }

        private bool isDecryptionCancelled() {
            return interruptDecryption;
        }

        public DecryptAndPlay(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// Returns the decrypted file at destFilePath, or null with the error code set. The first
        /// try only opens the input and checks the marker; the stream stays open, positioned after
        /// the marker, for the second try, which branches on the third marker byte.
        /// </summary>
        public virtual File decryptFile(string destFilePath, string securityKey, string uniqueID, string macAddress)
		{
			BufferedInputStream @in;
			int c1, c2, c3;
			try
			{
				File f = new File(filePath);
				DecryptAndPlay.INPUT_FILE_TYPE = getFileExtension(f);
                @in = new BufferedInputStream(new FileInputStream(f));

                // checking the file header
                c1 = @in.read();
                c2 = @in.read();
                c3 = @in.read();
                // Only '*=*' and '*=/' pass; anything else, including a file shorter than three
                // bytes where read returns -1, closes the stream and sets -2.
                if (c1 == '*' && c2 == '=' && (c3 == '*' ||
				   c3 == '/'))
				{
                    //not an empty
                }
				else
				{
					@in.close();
					this.setError(-2);
					return null;
				}
			}
			catch (FileNotFoundException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (IOException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (IllegalBlockSizeException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (BadPaddingException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (java.security.NoSuchAlgorithmException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (NoSuchPaddingException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}
			catch (java.security.InvalidKeyException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
				setError(-11);
				return null;
			}

			FileOutputStream fout = null;
			try
			{
				// not an empty
				if (c1 == '*' && c2 == '=' && c3 == '*')
				{
					// Read header length
					int headerlen = @in.read();
					// headerlen comes from a single read() byte, so the header is at most 255
					// bytes; in this format it is decoded with the platform default encoding.
					byte[] header = new byte[headerlen];
					@in.read(header);

					string headerstr = Encoding.Default.GetString(header);
					System.Console.WriteLine("DecryptAndPlay.decryptFile() headerstr: " + headerstr);
                    string[] headerFields = headerstr.Split (';');
                    // Field index 2 of the ';'-split header is the size of every read, so a header
                    // "p;q;4096" gives 4096-byte chunks; a missing field or non-numeric value
                    // raises an exception that none of the catch blocks handle.
                    int bufferLength = System.Convert.ToInt32(headerFields[2]);
                    //parse elements
                    if (INPUT_FILE_TYPE.Equals ("eml")) {
                        // For .eml inputs a null or whitespace-only key stops with -10 before any
                        // output file is created.
                        if (securityKey == null || trim(securityKey).Length == 0) {
                            setError (-10);
                            return null;
                        }
                    }

                    File outputFile;

                    // Any existing file at destFilePath is deleted and recreated empty, so its old
                    // content is lost even if decryption later fails.
                    outputFile = new File(destFilePath);
                    if (outputFile.exists()) {// delete if exists
                        outputFile.delete();
                    }
                    outputFile.createNewFile();

                    fout = new FileOutputStream(outputFile);
                    BufferedOutputStream bout = new BufferedOutputStream(fout, 8192);

                    // Setup crypto
                    byte[] key = Utils.keyBytes(securityKey);
                    SecretKeySpec skeySpec = new SecretKeySpec(key, "AES");
                    // Cipher.getInstance("AES") uses the provider's default mode and padding, with
                    // the key bytes produced by Utils.keyBytes.
                    Cipher cipher = Cipher.getInstance("AES");
                    cipher.init(Cipher.DECRYPT_MODE, skeySpec);
                    byte[] buffer = new byte[bufferLength];
                    byte[] bytes = null;

                    System.Console.WriteLine("DecryptAndPlay.decryptFile() input file is xml: " + INPUT_FILE_TYPE.Equals ("eml"));

                    //Parse content
                    while (!isDecryptionCancelled()) {
                        int c = @in.read(buffer);
                        // At end of input the held last chunk is written; for .eml it is first
                        // trimmed of trailing whitespace, passing through the default encoding
                        // both ways.
                        if (c <= 0) {
                            if (INPUT_FILE_TYPE.Equals ("eml")) {
                                if (bytes != null && bytes.Length > 0) {
                                    string value = trim(Encoding.Default.GetString(bytes));    

                                    bytes = Encoding.Default.GetBytes(trim(value));

                                    bout.write(bytes, 0, bytes.Length);
                                }
                            } else {
                                if (bytes != null && bytes.Length > 0) {
                                    bout.write(bytes, 0, bytes.Length);
                                }                          
                            }
                            break;
                        } else {

                            if (bytes != null && bytes.Length > 0) {
                                bout.write(bytes, 0, bytes.Length);
                            }

                            // The first min(macAddress.Length, c) bytes of every chunk are XORed
                            // with the character codes of macAddress, so with a 17-character
                            // address and a 4096-byte chunk, bytes 0 to 16 change.
                            for(int i = 0; i < macAddress.Length && i< c; i++){

                                buffer[i] = (byte)(buffer[i] ^ macAddress[i]);

                            }


                            // Each chunk gets its own doFinal and is decrypted as an independent
                            // message, so chunk boundaries here must line up with separately
                            // encrypted messages, otherwise IllegalBlockSizeException or
                            // BadPaddingException ends in -11.
                            bytes = cipher.doFinal(buffer, 0, c);
                        }
                    }
                    bout.flush();
                    bout.close();
                    @in.close();
                    // The loop also ends when cancelDecryption has set the flag; the partial
                    // output is then deleted and -16 set instead of returning the file.
                    if (isDecryptionCancelled() && outputFile != null && outputFile.exists()) {
                        outputFile.delete();
                        this.setError(-16); //decryption action is cancelled
                        return null;
                    }
					return outputFile;
				}
				else if (c1 == '*' && c2 == '=' && c3 == '-')
				{
					// Invalid file type
					System.Console.WriteLine("DecryptAndPlay.decryptFile() Error invalid file");
					this.setError(-2);
					return null;
				}

                else if (c1 == '*' && c2 == '=' && c3 == '/') {

                    // Read header length
                    int headerlen = @in.read();
                    byte[] header = new byte[headerlen];
                    @in.read(header);

                    // In this format the header bytes go through Utils.commonDecryptionFromBytes
                    // instead of a plain decode, and the chunk size sits in field index 3.
                    string headerstr = zenmelor.decrypter.utils.Utils.commonDecryptionFromBytes(header);
                    System.Console.WriteLine("DecryptAndPlay.decryptFile() headerstr: " + headerstr);
                    string[] headerFields = headerstr.Split (';');
                    int bufferLength = System.Convert.ToInt32(headerFields[3]);

                    if (INPUT_FILE_TYPE.Equals ("eml")) {
                        if (securityKey == null || trim(securityKey).Length == 0) {
                            setError (-10);
                            return null;
                        }
                    }

                    File outputFile;

                    outputFile = new File(destFilePath);
                    if (outputFile.exists()) {// delete if exists
                        outputFile.delete();
                    }
                    outputFile.createNewFile();

                    fout = new FileOutputStream(outputFile);
                    BufferedOutputStream bout = new BufferedOutputStream(fout, 8192);

                    // Setup crypto
                    byte[] key = Utils.keyBytes(securityKey);
                    SecretKeySpec skeySpec = new SecretKeySpec(key, "AES");
                    Cipher cipher = Cipher.getInstance("AES");
                    cipher.init(Cipher.DECRYPT_MODE, skeySpec);
                    byte[] buffer = new byte[bufferLength];
                    byte[] bytes = null;

                    System.Console.WriteLine("DecryptAndPlay.decryptFile() input file is xml: " + INPUT_FILE_TYPE.Equals ("eml"));

                    //Parse content
                    while (!isDecryptionCancelled()) {
                        int c = @in.read(buffer);
                        if (c <= 0) {
                            if (INPUT_FILE_TYPE.Equals ("eml")) {
                                if (bytes != null && bytes.Length > 0) {
                                    string value = trim(Encoding.Default.GetString(bytes));                             

                                    bytes = Encoding.Default.GetBytes(trim(value));
                                    bout.write(bytes, 0, bytes.Length);
                                }
                            } else {
                                if (bytes != null && bytes.Length > 0) {
                                    bout.write(bytes, 0, bytes.Length);
                                }                          
                            }
                            break;
                        } else {

                            if (bytes != null && bytes.Length > 0) {
                                bout.write(bytes, 0, bytes.Length);
                            }                 

                            // Unlike the '*=*' format, chunks here are decrypted without the
                            // macAddress XOR.
                            bytes = cipher.doFinal(buffer, 0, c);
                        }
                    }
                    bout.flush();
                    bout.close();
                    @in.close();
                    if (isDecryptionCancelled() && outputFile != null && outputFile.exists()) {
                        outputFile.delete();
                        this.setError(-16); //decryption action is cancelled
                        return null;
                    }
                    return outputFile;
                }

				else
				{
					this.setError(-2);
					return null;
				}
			}
			catch (FileNotFoundException e)
			{
				// Exceptions in this block are recorded in Constants.lastError and then fall
				// through to the -11 return below, after the finally block closes the streams.
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			catch (IOException e)
			{
				   Constants.lastError =  e.getMessage();
                 e.printStackTrace();
			}
			catch (IllegalBlockSizeException e)
			{
				   Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			catch (BadPaddingException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			catch (java.security.NoSuchAlgorithmException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			catch (NoSuchPaddingException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			catch (java.security.InvalidKeyException e)
			{
				Constants.lastError =  e.getMessage();
				e.printStackTrace();
			}
			finally
			{
				// Closes what an error left open; closing a closed stream again does nothing.
				fout?.close();
				@in.close();
			}
			setError(-11);
			return null;
		}

		/// <summary>
		/// Returns the last code set by decryptFile; decryptFile does not reset it at the start of
		/// a call, so a successful run leaves an earlier code in place.
		/// </summary>
		public virtual int getError()
		{
			return error;
		}

		public virtual void cancelDecryption()
		{
			// The flag is never cleared, so later decryptFile calls on this instance skip the read
			// loop, delete the new output file and set -16.
			this.interruptDecryption = true;
		}
    }
}
