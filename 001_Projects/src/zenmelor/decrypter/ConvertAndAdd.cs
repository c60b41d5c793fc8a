/*
 * Converts protected media files into a form keyed to a MAC address and reads and writes the
 * package's encrypted settings files. startReEncryption checks a file's leading marker bytes and
 * parses its header into a MediaRecord. It then compares the header's token with the caller's
 * verified token. For one format it also rewrites the file in place, with each block XORed against
 * the MAC address and a thumbnail extracted to the .thumbs folder. Accepted records pass through
 * setMediaRecord into a per-instance list and a last-record field, while the root and thumbnail
 * paths, the stop flag and the package dates are static and shared by every instance.
 */
using System;
using IKVM.Runtime;
using zenmelor.decrypter.utils;

namespace zenmelor.decrypter
{
	public class ConvertAndAdd : java.lang.Object
	{
		/// <summary>
		/// Static, so STOP_CONVERSION on any instance halts a conversion running on any other. It
		/// is read between thumbnail chunks and between blocks, and only STOP_CONVERSION changes
		/// it.
		/// </summary>
		private static bool conversionStopped = false;
		
		/// <summary>
		/// Holds each accepted MediaRecord once, compared by equals, in the order first accepted;
		/// getMediaRecord(string) searches it newest first.
		/// </summary>
		private java.util.ArrayList mediaRecords;
		
		/// <summary>
		/// Set by each constructor to rootDir + "/.thumbs"; extracted thumbnails are written there
		/// as &lt;title&gt;.png.
		/// </summary>
		private static string THUMBS_DIR_PATH;
		
		/// <summary>
		/// Text after a colon in the conf file or epoch milliseconds, set only through
		/// setPkgValidity; stays "" until a matching conf is read.
		/// </summary>
		private static string PKG_START_DATE = "";
		
		/// <summary>
		/// Set alongside the start date; becomes "" when the conf holds only a StartDate entry.
		/// </summary>
		private static string PKG_EXPIRY_DATE = "";
		
		/// <summary>
		/// Folder for the .eafttemp conversion file and for the conf that setPkgValidity rewrites;
		/// "" until a constructor runs.
		/// </summary>
		private static string ROOT_DIR = "";
		
		/// <summary>
		/// Only checked for being non-blank, and only for files already in the converted format,
		/// where a blank value returns -9.
		/// </summary>
		private string loginID;
		
		private string password;
		
		/// <summary>
		/// Last record passed to setMediaRecord, even when that record was already in the list.
		/// </summary>
		private MediaRecord lastMediaRecord;
		
		public ConvertAndAdd(string rootDir, string loginID, string password, string serverIPAddress, int port, string product, string buildNumber)
		{
			mediaRecords = new java.util.ArrayList();
			this.loginID = loginID;
			this.password = password;
			ROOT_DIR = rootDir;
			// Replaces the static paths for every instance; mkdir creates only the last folder, so
			// rootDir must already exist.
			THUMBS_DIR_PATH = new java.lang.StringBuilder(java.lang.String.valueOf(rootDir)).append("/").append(".thumbs").toString();
			java.io.File file = new java.io.File(THUMBS_DIR_PATH);
			if (!file.exists() || !file.isDirectory())
			{
				file.mkdir();
			}
		}
		
		/// <summary>
		/// Return codes: 1 accepted, -1 blank MAC, -2 blank path, unknown format or stopped, -9
		/// missing login or password, -15 token mismatch, -4 I/O or mapped Java exception. Every
		/// path that returns 1 has passed the token check and stored the record.
		/// </summary>
		[Obsolete]
		public virtual int startReEncryption(string macAddress, string filePath, string verifiedToken)
		{
			if (macAddress == null || java.lang.String.instancehelper_trim(macAddress).Length == 0)
			{
				return -1;
			}
			if (filePath == null || java.lang.String.instancehelper_trim(filePath).Length == 0)
			{
				return -2;
			}
			java.io.BufferedInputStream bufferedInputStream = null;
			java.io.FileOutputStream tempOutputStream = null, thumbFileOutputStream = null;
			try
			{
				java.io.File file = new java.io.File(filePath);
				lock (file)
				{
					bufferedInputStream = new java.io.BufferedInputStream(new java.io.FileInputStream(file));
					// The third byte picks the format; only the first branch also checks the first
					// two bytes.
					int first = bufferedInputStream.read();
					int second = bufferedInputStream.read();
					int third = bufferedInputStream.read();
					MediaRecord record;
					// Already converted: a one-byte header length (0 to 255), then plain text
					// "title;token". The file itself is not modified.
					if (first == 42 && second == 61 && third == 42)
					{
						try
						{
							int headerLength = bufferedInputStream.read();
							record = new MediaRecord();
							byte[] header = new byte[headerLength];
							bufferedInputStream.read(header);
							string headerText = java.lang.String.newhelper(header);
							string[] parts = java.lang.String.instancehelper_split(headerText, ";");
							record.setTitle(parts[0]);
							record.setKey(macAddress);
							record.setFilePath(filePath);
							// Derived from the title; this branch writes no thumbnail itself.
							record.setThumbname(new java.lang.StringBuilder(java.lang.String.valueOf(THUMBS_DIR_PATH)).append("/").append(record.getTitle()).append(".png").toString());
							record.setToken(parts[1]);
							if (loginID == null || java.lang.String.instancehelper_trim(loginID).Length <= 0 || password == null || java.lang.String.instancehelper_trim(password).Length <= 0)
							{
								bufferedInputStream.close();
								return -9;
							}
							// A blank or different verified token leaves the file's token in the
							// Token singleton for the caller to read and returns -15.
							if (verifiedToken == null || java.lang.String.instancehelper_trim(verifiedToken).Length == 0 || !java.lang.String.instancehelper_equals(verifiedToken, record.getToken()))
							{
								Token.getInstance().setToken(record.getToken());
								bufferedInputStream.close();
								return -15;
							}
							int status = (!java.lang.String.instancehelper_equals(verifiedToken, record.getToken())) ? -3 : 2;
							if (status != 2)
							{
								bufferedInputStream.close();
								return status;
							}
							setMediaRecord(record);
							bufferedInputStream.close();
							return 1;
						}
						catch (System.Exception ex)
						{
							// Exceptions that IKVM maps to a Java exception are printed and give
							// -4; anything else is rethrown.
							java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
							if (exception == null)
							{
								throw;
							}
							exception.printStackTrace();
							return -4;
						}
					}
					else if (third == 45)
					{
						// Unconverted format: header "title;thumbSize;token;blockSize", then
						// thumbSize thumbnail bytes, then blocks, each preceded by
						// Constants.FILE_HEADER_SIZE bytes. The converted copy is built in
						// ROOT_DIR/.eafttemp.
						string tempFilePath = new java.lang.StringBuilder(java.lang.String.valueOf(ROOT_DIR)).append("/.eafttemp").toString();
						java.io.File tempFile = new java.io.File(tempFilePath);
						if (tempFile.exists())
						{
							tempFile.delete();
						}
						tempFile.createNewFile();
						tempOutputStream = new java.io.FileOutputStream(tempFile);
						java.io.BufferedOutputStream bufferedOutputStream = new java.io.BufferedOutputStream(tempOutputStream, 8192);
						int headerLength = bufferedInputStream.read();
						record = new MediaRecord();
						byte[] header = new byte[headerLength];
						bufferedInputStream.read(header);
						string headerText = java.lang.String.newhelper(header);
						java.lang.System.@out.println(new java.lang.StringBuilder().append("Str: ").append(headerText).toString());
						string[] parts = java.lang.String.instancehelper_split(headerText, ";");
						record.setTitle(parts[0]);
						record.setFilePath(filePath);
						record.setKey(macAddress);
						// Field order differs from the converted header: here the token is the
						// third field and the thumbnail size the second.
						record.setToken(parts[2]);
						int blockSize = java.lang.Integer.parseInt(parts[3]);
						int thumbSize = java.lang.Integer.parseInt(parts[1]);
						if (verifiedToken == null || java.lang.String.instancehelper_trim(verifiedToken).Length == 0 || !java.lang.String.instancehelper_equals(verifiedToken, record.getToken()))
						{
							Token.getInstance().setToken(record.getToken());
							bufferedInputStream.close();
							bufferedOutputStream.close();
							return -15;
						}
						java.lang.System.@out.println(new java.lang.StringBuilder().append("ConvertAndAdd.startReEncryption() verifiedToken: ").append(verifiedToken).toString());
						java.lang.System.@out.println(new java.lang.StringBuilder().append("ConvertAndAdd.startReEncryption() mr.getToken(): ").append(record.getToken()).toString());
						int status = (!java.lang.String.instancehelper_equals(verifiedToken, record.getToken())) ? -3 : 2;
						java.lang.System.@out.println(status);
						if (status != 2)
						{
							bufferedInputStream.close();
							bufferedOutputStream.close();
							return status;
						}
						// The converted header drops the thumbnail size: title Song, token abc and
						// block size 4096 give "Song;abc;4096", 13 characters, written after the
						// three marker bytes as length byte 13.
						string newHeader = new java.lang.StringBuilder().append(record.getTitle()).append(';').append(record.getToken()).append(";").append(blockSize).toString();
						bufferedOutputStream.write(42);
						bufferedOutputStream.write(61);
						bufferedOutputStream.write(42);
						bufferedOutputStream.write(java.lang.String.instancehelper_length(newHeader));
						bufferedOutputStream.write(java.lang.String.instancehelper_getBytes(newHeader));
						// Thumbnail bytes sit between the header and the blocks, so they must be
						// consumed before the first block is read; with thumbSize 0 the stream is
						// already at the first block.
						if (thumbSize > 0)
						{
							record.setThumbname(new java.lang.StringBuilder(java.lang.String.valueOf(THUMBS_DIR_PATH)).append("/").append(record.getTitle()).append(".png").toString());
							java.io.File thumbFile = new java.io.File(record.getThumbname());
							if (!thumbFile.exists())
							{
								thumbFile.createNewFile();
							}
							thumbFileOutputStream = new java.io.FileOutputStream(thumbFile);
							java.io.BufferedOutputStream thumbOutputStream = new java.io.BufferedOutputStream(thumbFileOutputStream);
							byte[] buffer = new byte[1024];
							// Reads at most 1024 bytes per pass and never past thumbSize; for
							// example 2500 bytes go as 1024, 1024, 452.
							while (!conversionStopped && thumbSize > 0)
							{
								int readCount;
								if (thumbSize > 1024)
								{
									readCount = bufferedInputStream.read(buffer);
								}
								else
								{
									readCount = bufferedInputStream.read(buffer, 0, thumbSize);
								}
								thumbSize -= readCount;
								thumbOutputStream.write(buffer, 0, readCount);
							}
							thumbOutputStream.flush();
							thumbOutputStream.close();
						}
						// Each pass discards the block header, reads up to blockSize bytes and
						// XORs only the first min(MAC length, bytes read) of them with the MAC's
						// characters. A 17-character MAC and blockSize 4096 change bytes 0 to 16
						// and copy 17 to 4095 unchanged. A read of 0 or -1 ends the loop.
						while (!conversionStopped)
						{
							byte[] block = new byte[blockSize];
							byte[] blockHeader = new byte[Constants.FILE_HEADER_SIZE];
							bufferedInputStream.read(blockHeader);
							int readCount = bufferedInputStream.read(block);
							if (readCount <= 0)
							{
								break;
							}
							for (int i = 0; i < java.lang.String.instancehelper_length(macAddress) && i < readCount; i++)
							{
								block[i] = (byte)(block[i] ^ java.lang.String.instancehelper_charAt(macAddress, i));
							}
							bufferedOutputStream.write(block, 0, readCount);
						}
						// Only a completed pass replaces the original: it is deleted, the temp
						// file is renamed into its place and the record is stored. A stopped pass
						// leaves the original and the partial temp file, then reaches the shared
						// tail, which returns -2 because the flag is still set.
						if (!conversionStopped)
						{
							bufferedOutputStream.flush();
							bufferedOutputStream.close();
							bufferedInputStream.close();
							file.delete();
							tempFile.renameTo(file);
							setMediaRecord(record);
							return 1;
						}
						bufferedOutputStream.flush();
						bufferedOutputStream.close();
						bufferedInputStream.close();
					}
					else if (third == 47)
					{
						// Encrypted-header format: Utils.commonDecryptionFromBytes decodes the
						// header into "title;thumbSize;token". The file is left untouched and only
						// the record is built.
						int headerLength = bufferedInputStream.read();
						record = new MediaRecord();
						byte[] header = new byte[headerLength];
						bufferedInputStream.read(header);
						string headerText = Utils.commonDecryptionFromBytes(header);
						string[] parts = java.lang.String.instancehelper_split(headerText, ";");
						record.setTitle(parts[0]);
						record.setFilePath(filePath);
						record.setKey(macAddress);
						record.setToken(parts[2]);
						int thumbSize = java.lang.Integer.parseInt(parts[1]);
						if (verifiedToken == null || java.lang.String.instancehelper_trim(verifiedToken).Length == 0 || !java.lang.String.instancehelper_equals(verifiedToken, record.getToken()))
						{
							Token.getInstance().setToken(record.getToken());
							bufferedInputStream.close();
							return -15;
						}
						int status = (!java.lang.String.instancehelper_equals(verifiedToken, record.getToken())) ? -3 : 2;
						if (status != 2)
						{
							bufferedInputStream.close();
							return status;
						}
						// The thumbnail path is set only when the header reports a thumbnail;
						// otherwise it is not set here.
						if (thumbSize > 0)
						{
							record.setThumbname(new java.lang.StringBuilder(java.lang.String.valueOf(THUMBS_DIR_PATH)).append("/").append(record.getTitle()).append(".png").toString());
						}
					}
					else
					{
						bufferedInputStream.close();
						return -2;
					}
					// Reached by the third format and by a stopped conversion; a set stop flag
					// returns -2 without storing the record.
					if (!conversionStopped)
					{
						bufferedInputStream.close();
						setMediaRecord(record);
						return 1;
					}
					bufferedInputStream.close();
					return -2;
				}
			}
			catch (java.io.IOException ex)
			{
				ex.printStackTrace();
				return -4;
			}
			finally
			{
				// Closes what an error left open; closing a closed stream again does nothing.
				bufferedInputStream?.close();
				tempOutputStream?.close();
				thumbFileOutputStream?.close();
			}
		}
		
		/// <summary>
		/// lastMediaRecord changes on every call. The list compares with equals, so a repeated
		/// record is not added twice but still becomes the last one.
		/// </summary>
		private void setMediaRecord(MediaRecord record)
		{
			lastMediaRecord = record;
			if (!mediaRecords.contains(record))
			{
				mediaRecords.add(record);
			}
		}
		
		/// <summary>
		/// Reads pkgPath/conf whole and decrypts it with AES under the key that Utils.keyBytes
		/// derives from secKey; mode 2 is Cipher.DECRYPT_MODE. A missing file, wrong key or bad
		/// padding prints a stack trace and returns "", which setPkgValidity treats as no known
		/// entry.
		/// </summary>
		public static string getPackageConfiguration(string pkgPath, string secKey)
		{
			java.io.File file = new java.io.File(new java.lang.StringBuilder(java.lang.String.valueOf((object)pkgPath)).append("/conf").toString());
			try
			{
				java.io.FileInputStream fileInputStream = new java.io.FileInputStream(file);
				byte[] array = new byte[(int)file.length()];
				fileInputStream.read(array);
				fileInputStream.close();
				byte[] key = Utils.keyBytes(secKey);
				javax.crypto.spec.SecretKeySpec secretKeySpec = new javax.crypto.spec.SecretKeySpec(key, "AES");
				javax.crypto.Cipher cipher = javax.crypto.Cipher.getInstance("AES");
				cipher.init(2, secretKeySpec);
				byte[] bytes = cipher.doFinal(array);
				string result = java.lang.String.newhelper(bytes);
				return result;
			}
			catch (java.io.FileNotFoundException ex)
			{
				ex.printStackTrace();
			}
			catch (java.io.IOException ex)
			{
				ex.printStackTrace();
			}
			catch (java.security.NoSuchAlgorithmException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.NoSuchPaddingException ex)
			{
				ex.printStackTrace();
			}
			catch (java.security.InvalidKeyException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.IllegalBlockSizeException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.BadPaddingException ex)
			{
				ex.printStackTrace();
			}
			return "";
		}
		
		private static void setStartDate(string date)
		{
			PKG_START_DATE = date;
		}
		
		private static void setExpiryDate(string date)
		{
			PKG_EXPIRY_DATE = date;
		}
		
		/// <summary>
		/// This static overload takes the content first and a ready SecretKey, while the public
		/// instance overload takes the folder first and a key string. Either way, rootDirPath/conf
		/// is deleted, recreated and filled with the encrypted bytes.
		/// </summary>
		private static void writePackageConfiguration(string confContent, string rootDirPath, javax.crypto.SecretKey secretKey)
		{
			try
			{
				java.io.File file = new java.io.File(rootDirPath, "conf");
				if (file.exists())
				{
					file.delete();
				}
				file.createNewFile();
				byte[] array = encryptDoCrypto(confContent, secretKey);
				java.io.FileOutputStream fileOutputStream = new java.io.FileOutputStream(file);
				fileOutputStream.write(array, 0, array.Length);
				fileOutputStream.close();
			}
			catch (java.io.IOException ex)
			{
				ex.printStackTrace();
			}
		}
		
		/// <summary>
		/// AES encryption, mode 1 being Cipher.ENCRYPT_MODE, of the string's default-charset bytes;
		/// returns null when one of the listed crypto exceptions is caught.
		/// </summary>
		private static byte[] encryptDoCrypto(string word, javax.crypto.SecretKey secretKey)
		{
			try
			{
				javax.crypto.Cipher cipher = javax.crypto.Cipher.getInstance("AES");
				cipher.init(1, secretKey);
				byte[] bytes = java.lang.String.instancehelper_getBytes(word);
				byte[] result = cipher.doFinal(bytes);
				return result;
			}
			catch (java.security.NoSuchAlgorithmException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.NoSuchPaddingException ex)
			{
				ex.printStackTrace();
			}
			catch (java.security.InvalidKeyException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.IllegalBlockSizeException ex)
			{
				ex.printStackTrace();
			}
			catch (javax.crypto.BadPaddingException ex)
			{
				ex.printStackTrace();
			}
			return null;
		}
		
		/// <summary>
		/// Sets the static flag shared by all instances. Until false is passed again, later calls
		/// return -2 for any file not already converted.
		/// </summary>
		public virtual void STOP_CONVERSION(bool stopConversion)
		{
			conversionStopped = stopConversion;
		}
		
		/// <summary>
		/// Stores the activation key in the Token singleton only when both it and the verified
		/// token are non-blank, then runs the three-argument overload.
		/// </summary>
		public virtual int startReEncryption(string macAddress, string filePath, string verifiedToken, string activationKey)
		{
			if (verifiedToken != null && java.lang.String.instancehelper_trim(verifiedToken).Length > 0 && activationKey != null && java.lang.String.instancehelper_trim(activationKey).Length > 0)
			{
				Token.getInstance().setActivationKey(activationKey);
			}
			return startReEncryption(macAddress, filePath, verifiedToken);
		}
		
		/// <summary>
		/// Decodes the conf through getPackageConfiguration and sets the static dates from its
		/// leading entry: FromActivation, NoExpiry, StartDate or ExpiryDate. Returns false for
		/// anything else, including "" when the conf could not be read.
		/// </summary>
		public static bool setPkgValidity(string pkgPath, string secKey)
		{
			string packageConfiguration = getPackageConfiguration(pkgPath, secKey);
			if (java.lang.String.instancehelper_startsWith(packageConfiguration, "FromActivation"))
			{
				// FromActivation:<months> starts the package now, and expiry lands one day short
				// of that many months: with 3 months, day 10 of a month gives day 9 three months
				// later. Field 2 is Calendar.MONTH and 5 is Calendar.DATE. The result is saved as
				// "StartDate:<ms>-ExpiryDate:<ms>", so the next call takes the StartDate branch.
				int num = java.lang.Integer.parseInt(java.lang.String.instancehelper_trim(java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_indexOf(packageConfiguration, ":") + 1)));
				java.util.Calendar instance = java.util.Calendar.getInstance(java.util.Locale.getDefault());
				setStartDate(new java.lang.StringBuilder().append(instance.getTimeInMillis()).toString());
				string text = new java.lang.StringBuilder().append("StartDate:").append(instance.getTimeInMillis()).toString();
				instance.@set(2, instance.@get(2) + num);
				instance.@set(5, instance.@get(5) - 1);
				setExpiryDate(new java.lang.StringBuilder().append(instance.getTimeInMillis()).toString());
				text = new java.lang.StringBuilder().append(text).append("-ExpiryDate:").append(instance.getTimeInMillis()).toString();
				byte[] key = Utils.keyBytes(secKey);
				javax.crypto.spec.SecretKeySpec secretKey = new javax.crypto.spec.SecretKeySpec(key, "AES");
				// Writes to ROOT_DIR, not pkgPath, so the constructor must have set ROOT_DIR to
				// the package's folder for the next read to find this file.
				writePackageConfiguration(text, ROOT_DIR, secretKey);
				return true;
			}
			if (java.lang.String.instancehelper_startsWith(packageConfiguration, "NoExpiry"))
			{
				// NoExpiry:<value> sets both start and expiry to the text after the first colon.
				string date = java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_indexOf(packageConfiguration, ":") + 1);
				setStartDate(date);
				setExpiryDate(date);
				return true;
			}
			if (java.lang.String.instancehelper_startsWith(packageConfiguration, "StartDate"))
			{
				if (packageConfiguration.Contains("ExpiryDate"))
				{
					// For "StartDate:100-ExpiryDate:200" the start is the text between the first
					// ':' and the first '-', "100", and the expiry is the text after the last ':',
					// "200".
					setStartDate(java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_indexOf(packageConfiguration, ":") + 1, java.lang.String.instancehelper_indexOf(packageConfiguration, "-")));
					setExpiryDate(java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_lastIndexOf(packageConfiguration, ":") + 1, java.lang.String.instancehelper_length(packageConfiguration)));
				}
				else
				{
					// Start only: the expiry becomes "", and getExpiryDate returns it as is.
					setStartDate(java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_indexOf(packageConfiguration, ":") + 1, java.lang.String.instancehelper_length(packageConfiguration)));
					setExpiryDate("");
				}
				return true;
			}
			if (java.lang.String.instancehelper_startsWith(packageConfiguration, "ExpiryDate"))
			{
				// Sets only the expiry; the start date keeps whatever value it had before.
				setExpiryDate(java.lang.String.instancehelper_substring(packageConfiguration, java.lang.String.instancehelper_lastIndexOf(packageConfiguration, ":") + 1, java.lang.String.instancehelper_length(packageConfiguration)));
				return true;
			}
			return false;
		}
		
		public static string getExpiryDate()
		{
			return ConvertAndAdd.PKG_EXPIRY_DATE;
		}
		
		public static string getStartDate()
		{
			return ConvertAndAdd.PKG_START_DATE;
		}
		
		/// <summary>
		/// Returns the value of the first child node of the first sTag element under eElement,
		/// which for a text-only element is its text. It assumes such an element, with a child,
		/// exists.
		/// </summary>
		internal static string getTagValue(string sTag, org.w3c.dom.Element eElement)
		{
			org.w3c.dom.NodeList nodeList = eElement.getElementsByTagName(sTag).item(0).getChildNodes();
			org.w3c.dom.Node node = nodeList.item(0);
			return node.getNodeValue();
		}
		
		public virtual MediaRecord getMediaRecord()
		{
			return lastMediaRecord;
		}
		
		/// <summary>
		/// Searches from the end, so the most recently added record with that path wins. The
		/// comparison is exact and case-sensitive, and null comes back when nothing matches.
		/// </summary>
		public virtual MediaRecord getMediaRecord(string filepath)
		{
			for (int i = mediaRecords.size() - 1; i >= 0; i--)
			{
				MediaRecord mediaRecord = (MediaRecord)mediaRecords.get(i);
				if (java.lang.String.instancehelper_equals(mediaRecord.getFilePath(), filepath))
				{
					return mediaRecord;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the internal list itself, so changes made by the caller change what
		/// getMediaRecord(string) sees.
		/// </summary>
		public virtual java.util.ArrayList getAllMediaRecords()
		{
			return mediaRecords;
		}
		
		/// <summary>
		/// The same process-wide object that startReEncryption fills with mismatched tokens and
		/// activation keys.
		/// </summary>
		public virtual Token getTokenObject()
		{
			return Token.getInstance();
		}
		
		/// <summary>
		/// Same steps as the static overload, but the AES key comes from secretKeyStr through
		/// Utils.keyBytes, as in getPackageConfiguration, so text written here reads back with the
		/// same key string. The content is also printed to standard output.
		/// </summary>
		public virtual void writePackageConfiguration(string rootDirPath, string confContent, string secretKeyStr)
		{
			try
			{
				java.io.File file = new java.io.File(rootDirPath, "conf");
				if (file.exists())
				{
					file.delete();
				}
				file.createNewFile();
				byte[] key = Utils.keyBytes(secretKeyStr);
				javax.crypto.spec.SecretKeySpec secretKey = new javax.crypto.spec.SecretKeySpec(key, "AES");
				byte[] array = encryptDoCrypto(confContent, secretKey);
				java.io.FileOutputStream fileOutputStream = new java.io.FileOutputStream(file);
				fileOutputStream.write(array, 0, array.Length);
				fileOutputStream.close();
				java.lang.System.@out.println(new java.lang.StringBuilder().append("ConfContent: ").append(confContent).toString());
			}
			catch (java.io.IOException ex)
			{
				ex.printStackTrace();
			}
		}
		
		/// <summary>
		/// Writes rootDirPath/license encrypted with the common key: Constants.COMMON_SEC_KEY_STR
		/// is parsed as hexadecimal and BigInteger.toByteArray gives the key bytes.
		/// </summary>
		public virtual void writeLicense(string rootDirPath, string license)
		{
			try
			{
				java.io.File file = new java.io.File(rootDirPath, "license");
				if (file.exists())
				{
					file.delete();
				}
				file.createNewFile();
				byte[] key = new java.math.BigInteger(Constants.COMMON_SEC_KEY_STR, 16).toByteArray();
				javax.crypto.spec.SecretKeySpec secretKey = new javax.crypto.spec.SecretKeySpec(key, "AES");
				byte[] array = encryptDoCrypto(license, secretKey);
				java.io.FileOutputStream fileOutputStream = new java.io.FileOutputStream(file);
				fileOutputStream.write(array, 0, array.Length);
				fileOutputStream.close();
				java.lang.System.@out.println("ConfContent: license written");
			}
			catch (java.io.IOException ex)
			{
				ex.printStackTrace();
			}
		}
		
		/// <summary>
		/// Returns the decrypted licence only when its trimmed length equals the pattern's 19
		/// characters. Only the length is compared, and the untrimmed text is returned. A missing,
		/// empty or non-matching file gives null.
		/// </summary>
		public virtual string getLicense(string licenseFilePath)
		{
			java.io.File file = new java.io.File(licenseFilePath);
			if (file != null && file.exists() && file.isFile() && file.length() > 0L)
			{
				string text = Utils.commonDecryptionOfFile(file);
				if (text != null && java.lang.String.instancehelper_trim(text).Length == java.lang.String.instancehelper_length("xxxx-xxxx-xxxx-xxxx"))
				{
					return text;
				}
			}
			return null;
		}
		
		// Package setting files (openlimit, upgrade, overwrite) are AES with the common key, like the licence file.
		private static string readCommonFile(string filePath)
		{
			// A missing, empty or undecryptable file gives "", which the callers below turn into
			// their own defaults.
			java.io.File file = new java.io.File(filePath);
			if (file.exists() && file.isFile() && file.length() > 0L)
			{
				string text = Utils.commonDecryptionOfFile(file);
				if (text != null)
				{
					return java.lang.String.instancehelper_trim(text);
				}
			}
			return "";
		}
		
		// The package's open limit; "-1" (use the application's OpenLimit) when the file gives none.
		public virtual string getOpenLimit(string path)
		{
			string text = readCommonFile(path);
			// A file holding only whitespace trims to "" and so also gives "-1".
			return text.Length > 0 ? text : "-1";
		}
		
		// "true" when the package is an upgrade of an imported package; "false" when the file gives none.
		public virtual string getUpgrade(string path)
		{
			string text = readCommonFile(path);
			// The file's text is returned as it stands, so any non-empty value other than "true"
			// is passed on unchanged.
			return text.Length > 0 ? text : "false";
		}
		
		// Which parts an upgrade overwrites: "key=value,key=value" with keys .Tests, media, .Hierarchy, .QuestionBank; "" when none.
		public virtual string getOverWrite(string path)
		{
			return readCommonFile(path);
		}
	}
}
