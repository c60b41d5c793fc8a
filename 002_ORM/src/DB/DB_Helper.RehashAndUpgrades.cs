/*
 * Reads, re-encrypts and writes back the MAC-bound values in the SQLite database, and also holds
 * schema upgrade steps and metadata flags. Every database method opens its own connection on
 * ConnectionString2 and closes it in finally. The Get_ methods load a table into model objects.
 * The matching ReHash_ methods take that list, decrypt each non-blank Base64 field with the old
 * MAC address, encrypt it again with the new one, and change the objects in place. The update_
 * methods then write the same list back using positional parameters. Errors are mostly swallowed
 * or logged, and failure shows up as null, false or a default value rather than an exception.
 */
using System;
using System.Collections.Generic;
using zenmelor.decrypter.utils;
using Finisar.SQLite;

namespace PELRARA
{
	partial class DB_Helper
	{
		/// <summary>
		/// Builds pairs of package ID and media token where the media file name begins with a
		/// backslash, the package name and another backslash. Only tokens that this match ties to
		/// exactly one package are kept. The package ID is stored in the title field of each
		/// MediaRecord. Exceptions are swallowed and the rows read so far are returned, so an empty
		/// list can mean no match or an error.
		/// </summary>
		private List<MediaRecord> GetSingular_IMPORTED_PACKAGES_TABLE_media_PackageID_token()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			List<MediaRecord> list = new List<MediaRecord>();
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				// The inner query repeats the outer join, groups it by token and keeps tokens
				// whose count of IDs is 1. Example: a token on "\A\x.mp4" and on "\B\y.mp4"
				// matches packages A and B, so its count is 2 and it is left out. With no ESCAPE
				// clause, the backslash in LIKE is literal and % matches the rest of the path.
				string commandText = "select distinct a." + Package.COLUMN_NAMES.ID + ", b." + MediaRecord.TOKEN + " from " + IMPORTED_PACKAGES_TABLE_NAME + " a inner join " + MEDIA_TABLE_NAME + " b where b." + MediaRecord.FILENAME + " like '\\' || a." + Package.COLUMN_NAMES.NAME + " || '\\%' and b." + MediaRecord.TOKEN + " in (select a." + MediaRecord.TOKEN + " from( select distinct a." + Package.COLUMN_NAMES.ID + ", b." + MediaRecord.TOKEN + " from " + IMPORTED_PACKAGES_TABLE_NAME + " a inner join " + MEDIA_TABLE_NAME + " b where b." + MediaRecord.FILENAME + " like '\\' || a." + Package.COLUMN_NAMES.NAME + " || '\\%' ) a group by a." + MediaRecord.TOKEN + " having count(a." + Package.COLUMN_NAMES.ID + ") = 1 )";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = commandText;
				// A timeout of 0 means no time limit in ADO.NET, so the long self-join is never
				// cut off.
				sQLiteCommand.CommandTimeout = 0;
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					string pckg_titles = sQLiteDataReader[Package.COLUMN_NAMES.ID].ToString();
					string token = sQLiteDataReader[MediaRecord.TOKEN].ToString();
					list.Add(new MediaRecord
					{
						title = pckg_titles,
						token = token
					});
				}
				sQLiteDataReader.Close();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return list;
		}

		/// <summary>
		/// Returns the ID and token of rows whose token occurs exactly once in the tokens table, so
		/// duplicated tokens are dropped entirely. Failures are swallowed, giving back the rows
		/// read so far.
		/// </summary>
		private List<Token> GetSingularTOKENS_TABLE_ID_Token()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			List<Token> list = new List<Token>();
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string commandText = "select " + Token.COLUMN_NAMES.ID + ", " + Token.COLUMN_NAMES.TOKEN + " from " + TOKENS_TABLE_NAME + " where " + Token.COLUMN_NAMES.TOKEN + " in (select " + Token.COLUMN_NAMES.TOKEN + " from " + TOKENS_TABLE_NAME + " group by " + Token.COLUMN_NAMES.TOKEN + " having count(" + Token.COLUMN_NAMES.TOKEN + ")= 1)";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = commandText;
				sQLiteCommand.CommandTimeout = 0;
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					// The ID is parsed from its text form, so a non-numeric value throws and ends
					// the read with a partial list.
					int id = Convert.ToInt32(sQLiteDataReader[Token.COLUMN_NAMES.ID].ToString());
					string token = sQLiteDataReader[Token.COLUMN_NAMES.TOKEN].ToString();
					list.Add(new Token
					{
						ID = id,
						token = token
					});
				}
				sQLiteDataReader.Close();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return list;
		}

		/// <summary>
		/// Loads every imported package with its start and expiry dates still in encrypted Base64
		/// form. It returns null both for an empty table and on any error, never an empty list, so
		/// callers must test for null before looping.
		/// </summary>
		public List<Package> Get_IMPORTED_PACKAGES_TABLE()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				string CommandText = "SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + ";";
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				Package package = null;
				List<Package> listPackage = new List<Package>();
				SQLiteDataReader reader = sQLiteCommand.ExecuteReader();
				while (reader.Read())
				{
					int id = Convert.ToInt32(reader[Package.COLUMN_NAMES.ID].ToString());
					string startDateHashed = reader[Package.COLUMN_NAMES.START_DATE].ToString();
					string expiryDateHashed = reader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString();
					package = new Package(id, startDateHashed, expiryDateHashed);
					listPackage.Add(package);
				}
				reader.Close();
				return listPackage.Count > 0 ? listPackage : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return null;
		}

		/// <summary>
		/// Loads the file path, key and token of every media row, all in stored form. The file path
		/// is what update_media later matches on, so it must not be changed in between. Returns
		/// null on an empty table or an error.
		/// </summary>
		public List<MediaRecord> Get_media()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				string CommandText = "SELECT * FROM " + MEDIA_TABLE_NAME + ";";
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				MediaRecord mediaRecord = null;
				List<MediaRecord> listMediaRecord = new List<MediaRecord>();
				SQLiteDataReader reader = sQLiteCommand.ExecuteReader();
				while (reader.Read())
				{
					string filePath = reader[MediaRecord.FILENAME].ToString();
					string key = reader[MediaRecord.KEY].ToString();
					string token = reader[MediaRecord.TOKEN].ToString();
					mediaRecord = new MediaRecord
					{
						filePath = filePath,
						key = key,
						token = token
					};
					listMediaRecord.Add(mediaRecord);
				}
				reader.Close();
				return listMediaRecord.Count > 0 ? listMediaRecord : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return null;
		}

		/// <summary>
		/// Loads the ID and stored password of every profile. The ID is what update_PROFILE_TABLE
		/// matches on.
		/// </summary>
		public List<StudentProfile> Get_PROFILE_TABLE()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				string CommandText = "SELECT * FROM " + PROFILE_TABLE_NAME + ";";
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				StudentProfile studentProfile = null;
				List<StudentProfile> listStudentProfile = new List<StudentProfile>();
				SQLiteDataReader reader = sQLiteCommand.ExecuteReader();
				while (reader.Read())
				{
					int id = Convert.ToInt32(reader[StudentProfile.COLUMN_NAMES.ID].ToString());
					string passwordHashed = reader[StudentProfile.COLUMN_NAMES.PASSWORD].ToString();
					studentProfile = new StudentProfile(id, passwordHashed);
					listStudentProfile.Add(studentProfile);
				}
				reader.Close();
				return listStudentProfile.Count > 0 ? listStudentProfile : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return null;
		}

		/// <summary>
		/// Loads the token, security key and activation code of each token row, but not its ID.
		/// update_TOKENS_TABLE finds rows by the stored token text instead.
		/// </summary>
		public List<Token> Get_TOKENS_TABLE()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				string CommandText = "SELECT * FROM " + TOKENS_TABLE_NAME + ";";
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				Token token = null;
				List<Token> listToken = new List<Token>();
				SQLiteDataReader reader = sQLiteCommand.ExecuteReader();
				while (reader.Read())
				{
					string tokenHashed = reader[Token.COLUMN_NAMES.TOKEN].ToString();
					string securityKeyHashed = reader[Token.COLUMN_NAMES.SECURITY_KEY].ToString();
					string activationCodeHashed = reader[Token.COLUMN_NAMES.ActivationCode].ToString();
					token = new Token();
					token.token = tokenHashed;
					token.securityKey = securityKeyHashed;
					token.activationCode = activationCodeHashed;
					listToken.Add(token);
				}
				reader.Close();
				return listToken.Count > 0 ? listToken : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return null;
		}

		/// <summary>
		/// Re-encrypts the start and expiry date of each package from the old MAC address to the
		/// new one, changing the objects in place and returning the same list. Blank or whitespace
		/// fields stay as they are. A null field makes Trim throw. Any exception returns null,
		/// while packages handled before it are already changed, so null does not mean the list is
		/// untouched.
		/// </summary>
		public List<Package> ReHash_IMPORTED_PACKAGES_TABLE(List<Package> listPackage, string OldMACAddress, string NewMACAddress)
		{
			try
			{
				string startDateHashed = "", expiryDateHashed = "";
				foreach (Package package in listPackage)
				{
					startDateHashed = package.getStartDate();
					expiryDateHashed = package.getExpiryDate();

					if (!string.IsNullOrEmpty(startDateHashed.Trim()))
					{
						// Decode the Base64, decrypt with the old MAC, encrypt the plain text with
						// the new MAC and encode it again, so the stored form stays Base64 text.
						startDateHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(startDateHashed), OldMACAddress);
						startDateHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(startDateHashed, NewMACAddress));
						package.setStartDate(startDateHashed);
					}

					if (!string.IsNullOrEmpty(expiryDateHashed.Trim()))
					{
						expiryDateHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(expiryDateHashed), OldMACAddress);
						expiryDateHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(expiryDateHashed, NewMACAddress));
						package.setExpiryDate(expiryDateHashed);
					}
				}
				return listPackage.Count > 0 ? listPackage : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
			}

			return null;
		}

		/// <summary>
		/// Changes the media records in place for the new MAC address and returns the same list, or
		/// null if the list is empty or anything throws.
		/// </summary>
		public List<MediaRecord> ReHash_media(List<MediaRecord> listMediaRecord, string OldMACAddress, string NewMACAddress)
		{
			try
			{
				string keyHashed = "", tokenHashed = "";
				foreach (MediaRecord mediaRecord in listMediaRecord)
				{
					keyHashed = mediaRecord.key;
					tokenHashed = mediaRecord.token;

					if (!string.IsNullOrEmpty(keyHashed.Trim()))
					{
						// The key is not decrypted. Its new value is the new MAC address encrypted
						// under itself, so whatever the old key held is replaced. Example: with
						// new MAC M, the key becomes Base64 of the encryption of M with M.
						keyHashed = NewMACAddress;
						keyHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(keyHashed, NewMACAddress));
						mediaRecord.key = keyHashed;
					}

					if (!string.IsNullOrEmpty(tokenHashed.Trim()))
					{
						tokenHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(tokenHashed), OldMACAddress);
						tokenHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(tokenHashed, NewMACAddress));
						mediaRecord.token = tokenHashed;
					}
				}
				return listMediaRecord.Count > 0 ? listMediaRecord : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
			}

			return null;
		}

		/// <summary>
		/// Re-encrypts each non-blank profile password for the new MAC address in place. Returns
		/// null on an empty list or an error.
		/// </summary>
		public List<StudentProfile> ReHash_PROFILE_TABLE(List<StudentProfile> listStudentProfile, string OldMACAddress, string NewMACAddress)
		{
			try
			{
				string passwordHashed = "";
				foreach (StudentProfile studentProfile in listStudentProfile)
				{
					passwordHashed = studentProfile.getPassword();
					if (!string.IsNullOrEmpty(passwordHashed.Trim()))
					{
						passwordHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(passwordHashed), OldMACAddress);
						passwordHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(passwordHashed, NewMACAddress));
						studentProfile.setPassword(passwordHashed);
					}
				}
				return listStudentProfile.Count > 0 ? listStudentProfile : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
			}

			return null;
		}

		/// <summary>
		/// Re-encrypts the token, security key and activation code of each token row for the new
		/// MAC address, skipping blank fields.
		/// </summary>
		public List<Token> ReHash_TOKENS_TABLE(List<Token> listToken, string OldMACAddress, string NewMACAddress)
		{
			try
			{
				string tokenHashed = "", securityKeyHashed = "", activationCodeHashed = "";
				foreach (Token token in listToken)
				{
					tokenHashed = token.token;
					securityKeyHashed = token.securityKey;
					activationCodeHashed = token.activationCode;

					if (!string.IsNullOrEmpty(tokenHashed.Trim()))
					{
						tokenHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(tokenHashed), OldMACAddress);
						tokenHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(tokenHashed, NewMACAddress));
						// The new token is kept apart through setNewToken, while token.token keeps
						// the old cipher text. update_TOKENS_TABLE needs both: the old value to
						// find the row in its WHERE clause and the new one to write. Replacing
						// token.token here would leave the update looking for a value not yet
						// stored.
						token.setNewToken(tokenHashed);
					}

					if (!string.IsNullOrEmpty(securityKeyHashed.Trim()))
					{
						securityKeyHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(securityKeyHashed), OldMACAddress);
						securityKeyHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(securityKeyHashed, NewMACAddress));
						token.securityKey = securityKeyHashed;
					}

					if (!string.IsNullOrEmpty(activationCodeHashed.Trim()))
					{
						activationCodeHashed = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(activationCodeHashed), OldMACAddress);
						activationCodeHashed = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(activationCodeHashed, NewMACAddress));
						token.activationCode = activationCodeHashed;
					}
				}
				return listToken.Count > 0 ? listToken : null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
			}

			return null;
		}

		/// <summary>
		/// Writes the start and expiry date back for each package, matched by ID. With no explicit
		/// transaction each UPDATE commits on its own. A failure part way therefore leaves the
		/// earlier rows written, logs the error and returns false.
		/// </summary>
		private bool update_IMPORTED_PACKAGES_TABLE(List<Package> listPackage)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				// One command object is reused for every row. SetQueryParameters clears the old
				// parameters first; without that, each pass would add more values and the
				// positional binding would shift.
				foreach (Package package in listPackage)
				{
					string updateCmd = " UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET " +
						Package.COLUMN_NAMES.START_DATE + "=?, " +
						Package.COLUMN_NAMES.EXPIRY_DATE + "=? WHERE " +
						Package.COLUMN_NAMES.ID + "=?";
					sQLiteCommand.CommandText = updateCmd;
					sQLiteCommand.CommandTimeout = 0;
					// Values bind to the ? marks by position: start date, expiry date, then ID as
					// text.
					SetQueryParameters(sQLiteCommand, package.getStartDate(), package.getExpiryDate(), package.getId().ToString());
					sQLiteCommand.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return false;
		}

		/// <summary>
		/// Writes the key and token back for each media row, matched by file path. Each UPDATE
		/// commits on its own, so an error part way leaves earlier rows changed and returns false.
		/// </summary>
		private bool update_media(List<MediaRecord> listMediaRecord)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				foreach (MediaRecord mediaRecord in listMediaRecord)
				{
					string updateCmd = " UPDATE " + MEDIA_TABLE_NAME + " SET " +
						MediaRecord.KEY + "=?, " +
						MediaRecord.TOKEN + "=? WHERE " +
						MediaRecord.FILENAME + "=?";
					sQLiteCommand.CommandText = updateCmd;
					sQLiteCommand.CommandTimeout = 0;
					// The binding order is key, token, file path, matching the order of the ?
					// marks.
					SetQueryParameters(sQLiteCommand, mediaRecord.key, mediaRecord.token, mediaRecord.filePath);
					sQLiteCommand.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return false;
		}

		/// <summary>
		/// Writes the password back for each profile, matched by ID, one self-committing UPDATE per
		/// row.
		/// </summary>
		private bool update_PROFILE_TABLE(List<StudentProfile> listStudentProfile)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				foreach (StudentProfile studentProfile in listStudentProfile)
				{
					string updateCmd = " UPDATE " + PROFILE_TABLE_NAME + " SET " +
						StudentProfile.COLUMN_NAMES.PASSWORD + "=? WHERE " +
						StudentProfile.COLUMN_NAMES.ID + "=?";
					sQLiteCommand.CommandText = updateCmd;
					sQLiteCommand.CommandTimeout = 0;
					SetQueryParameters(sQLiteCommand, studentProfile.getPassword(), studentProfile.getId().ToString());
					sQLiteCommand.ExecuteNonQuery();
				}
				return true;
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return false;
		}

		/// <summary>
		/// Writes every token row back inside one transaction that is committed only after all rows
		/// have run. On an exception the commit is skipped, the error is logged and false is
		/// returned.
		/// </summary>
		private bool update_TOKENS_TABLE(List<Token> listToken)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.Transaction = sQLiteConnection.BeginTransaction();
				foreach (Token token in listToken)
				{
					string updateCmd = " UPDATE " + TOKENS_TABLE_NAME + " SET " +
						Token.COLUMN_NAMES.TOKEN + "=?," +
						Token.COLUMN_NAMES.SECURITY_KEY + "=?," +
						Token.COLUMN_NAMES.ActivationCode + "=? WHERE " +
						Token.COLUMN_NAMES.TOKEN + "=?";
					sQLiteCommand.CommandText = updateCmd;
					sQLiteCommand.CommandTimeout = 0;
					// Parameters in order: new token, security key, activation code, then the old
					// token that the WHERE clause matches.
					SetQueryParameters(sQLiteCommand, token.getNewToken(), token.securityKey, token.activationCode, token.token);
					sQLiteCommand.ExecuteNonQuery();
				}
				sQLiteCommand.Transaction.Commit();
				return true;
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return false;
		}

		/// <summary>
		/// Runs the shared column-adding command when either metadata column is missing. The
		/// command runs in a transaction that is rolled back, with the error logged, on failure.
		/// </summary>
		private void addColumns_METADATA_HDMI_VGA_Enabled_Max_Screen_Size_2_0()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			// The column check comes before any connection is opened, so an already upgraded
			// database opens none here.
			if (!isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled) || !isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.Max_Screen_Size))
			{
				try
				{
					sQLiteConnection = new SQLiteConnection(ConnectionString2);
					sQLiteConnection.Open();
					sQLiteCommand = sQLiteConnection.CreateCommand();
					sQLiteCommand.CommandText = addColumns_METADATA_HDMI_VGA_Enabled_Max_Screen_Size;
					sQLiteCommand.CommandTimeout = 0;
					sQLiteCommand.Transaction = sQLiteConnection.BeginTransaction();
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.Transaction.Commit();
				}
				catch (Exception xe)
				{
					// The null-conditional calls cover a failure before the command or transaction
					// exists, such as a failed Open.
					sQLiteCommand?.Transaction?.Rollback();
					Utils.LogFile(xe.Message, xe.ToString(), "");
				}
				finally
				{
					sQLiteConnection.Close();
					sQLiteConnection = null;
					sQLiteCommand = null;
				}
			}
		}

		/// <summary>
		/// Same pattern for the last-synced columns: the stored command runs if either column is
		/// missing.
		/// </summary>
		private void addColumns_METADATA_Last_PlayerParams_LiveStream_SyncedOn_2_2()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			if (!isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn) || !isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn))
			{
				try
				{
					sQLiteConnection = new SQLiteConnection(ConnectionString2);
					sQLiteConnection.Open();
					sQLiteCommand = sQLiteConnection.CreateCommand();
					sQLiteCommand.CommandText = addColumns_METADATA_Last_PlayerParams_LiveStream_SyncedOn;
					sQLiteCommand.CommandTimeout = 0;
					sQLiteCommand.Transaction = sQLiteConnection.BeginTransaction();
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.Transaction.Commit();
				}
				catch (Exception xe)
				{
					sQLiteCommand?.Transaction?.Rollback();
					Utils.LogFile(xe.Message, xe.ToString(), "");
				}
				finally
				{
					sQLiteConnection.Close();
					sQLiteConnection = null;
					sQLiteCommand = null;
				}
			}
		}

		/// <summary>
		/// Adds the screen-capture-apps synced column only when it is absent, in its own
		/// transaction.
		/// </summary>
		private void addColumns_METADATA_Last_ScreenCaptureApps_SyncedOn_2_3()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			if (!isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn))
			{
				try
				{
					sQLiteConnection = new SQLiteConnection(ConnectionString2);
					sQLiteConnection.Open();
					sQLiteCommand = sQLiteConnection.CreateCommand();
					sQLiteCommand.CommandText = addColumns_METADATA_Last_ScreenCaptureApps_SyncedOn;
					sQLiteCommand.CommandTimeout = 0;
					sQLiteCommand.Transaction = sQLiteConnection.BeginTransaction();
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.Transaction.Commit();
				}
				catch (Exception xe)
				{
					sQLiteCommand?.Transaction?.Rollback();
					Utils.LogFile(xe.Message, xe.ToString(), "");
				}
				finally
				{
					sQLiteConnection.Close();
					sQLiteConnection = null;
					sQLiteCommand = null;
				}
			}
		}

		/// <summary>
		/// The Package_ID column acts as the marker for this media table change: once the column
		/// exists, the change is not run again.
		/// </summary>
		private void fnMedia_removePK_filename_addColumn_PackageID()
		{
			if (!isColumnExistsInTable(MEDIA_TABLE_NAME, MediaRecord.Package_ID))
			{
				ExecuteSQLiteQuery(Media_removePK_filename_addColumn_PackageID);
			}
		}

		/// <summary>
		/// Runs the column change only when neither column exists. If just one of them exists,
		/// nothing is run.
		/// </summary>
		private void fnOnlinePackage_AddColumn_DownloadAndStreamAllowed()
		{
			if (!isColumnExistsInTable(sTBL_ONLINE_PACKAGES, SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed) && !isColumnExistsInTable(sTBL_ONLINE_PACKAGES, SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed))
			{
				ExecuteSQLiteQuery(TBL_ONLINE_PACKAGES_AddColumn_IsStreamAndIsDownload);
			}
		}

		/// <summary>
		/// Runs one SQL statement in its own connection and transaction, rolling back and logging
		/// on failure. Nothing is returned, so callers cannot tell whether it worked.
		/// </summary>
		private void ExecuteSQLiteQuery(string commandText)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = commandText;
				sQLiteCommand.CommandTimeout = 0;
				sQLiteCommand.Transaction = sQLiteConnection.BeginTransaction();
				sQLiteCommand.ExecuteNonQuery();
				sQLiteCommand.Transaction.Commit();
			}
			catch (Exception xe)
			{
				sQLiteCommand?.Transaction?.Rollback();
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
		}

		/// <summary>
		/// For each distinct token of media rows still at package 0, finds the package ID in the
		/// tokens table and writes it to those media rows. Each token has its own try block, so a
		/// failing token is logged and the rest are still processed.
		/// </summary>
		private void updatePackageIDForMediaBasedOnToken_3_1()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				List<string> listToken = GetDistinctTokensFromMediaForDBUpgrade_3_1();
				if (listToken.Count > 0)
				{
					foreach (string token in listToken)
					{
						try
						{
							// Get_PackageID_For_token_From_TOKENS_TABLE_3_1 returns "0" when no
							// row matches or the read fails. "0" is not blank, so the update still
							// runs, writing 0 to rows that are at 0 or -1.
							string PackageID = Get_PackageID_For_token_From_TOKENS_TABLE_3_1(token);
							if (!string.IsNullOrWhiteSpace(PackageID))
							{
								update_media_PackageID_By_token(token, PackageID);
							}
						}
						catch (Exception xe)
						{
							Utils.LogFile(xe.Message, xe.ToString(), "");
						}
					}
				}
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
			}
		}

		/// <summary>
		/// Returns the plain tokens of media rows whose Package_ID is 0, decrypted with this
		/// machine's MAC address. A row that fails to decode or decrypt ends the loop; the error is
		/// logged and the tokens read so far are returned.
		/// </summary>
		private List<string> GetDistinctTokensFromMediaForDBUpgrade_3_1()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			List<string> list = new List<string>();
			try
			{
				// The MAC address is read once and used for every row.
				string currentMacAddress = Utils.GetMACAddress(null);
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string commandText = "SELECT DISTINCT " + MediaRecord.TOKEN + " FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.Package_ID + " = 0";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = commandText;
				sQLiteCommand.CommandTimeout = 0;
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					string token = sQLiteDataReader[MediaRecord.TOKEN].ToString();
					string tokenDecrypted = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(token), currentMacAddress);
					list.Add(tokenDecrypted);
				}
				sQLiteDataReader.Close();
			}
			catch (Exception ex)
			{
				Utils.LogFile(ex.Message, ex.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return list;
		}

		/// <summary>
		/// Finds a token's package ID by encrypting the plain token with the current MAC and
		/// comparing the result to the stored text. It therefore finds a row only if that
		/// encryption yields the same Base64 that was stored. Only the first matching row is used.
		/// The default "0" remains when there is no match or the read fails.
		/// </summary>
		private string Get_PackageID_For_token_From_TOKENS_TABLE_3_1(string token)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			string result = "0";
			try
			{
				string currentMacAddress = Utils.GetMACAddress(null);
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string commandText = "SELECT " + Token.COLUMN_NAMES.PackageID + " FROM " + TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + " = ?";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = commandText;
				sQLiteCommand.CommandTimeout = 0;
				SetQueryParameters(sQLiteCommand, Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, currentMacAddress)));
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					result = sQLiteDataReader[Token.COLUMN_NAMES.PackageID].ToString();
					break;
				}
				sQLiteDataReader.Close();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return result;
		}

		/// <summary>
		/// Sets the package ID of media rows whose stored token equals the re-encrypted token, but
		/// only where the package ID is still -1 or 0, so rows already assigned keep their package.
		/// Returns true even when no row changed.
		/// </summary>
		public bool update_media_PackageID_By_token(string token, string PackageID)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				string currentMacAddress = Utils.GetMACAddress(null);
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				sQLiteCommand = sQLiteConnection.CreateCommand();
				string updateCmd = " UPDATE " + MEDIA_TABLE_NAME + " SET " +
					MediaRecord.Package_ID + "=? WHERE " +
					MediaRecord.TOKEN + "=? AND " +
					MediaRecord.Package_ID + " IN ('-1','0')";
				sQLiteCommand.CommandText = updateCmd;
				sQLiteCommand.CommandTimeout = 0;
				SetQueryParameters(sQLiteCommand, PackageID, Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, currentMacAddress)));
				sQLiteCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception xe)
			{
				Utils.LogFile(xe.Message, xe.ToString(), "");
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return false;
		}

		/// <summary>
		/// Reads the flag from the first metadata row. It stays false when the table is empty or
		/// the value cannot be parsed.
		/// </summary>
		public bool getIsLocalMacAddressUpdated()
		{
			bool result = false;
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string CommandText = "SELECT " + TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + " FROM " + sTBL_METADATA;
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					// Convert.ToBoolean on text accepts "True" or "False" in any case, which is
					// the form setIsLocalMacAddressUpdated writes.
					result = Convert.ToBoolean(sQLiteDataReader[TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated].ToString());
					break;
				}
				sQLiteDataReader.Close();
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return result;
		}

		/// <summary>
		/// Reads the status from the first metadata row. -1 is returned for no row or a failure, so
		/// those cases look the same as a stored -1.
		/// </summary>
		public int getServerMacAddressUpdateStatus()
		{
			int result = -1;
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string CommandText = "SELECT " + TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + " FROM " + sTBL_METADATA;
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					result = Convert.ToInt32(sQLiteDataReader[TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus].ToString());
					break;
				}
				sQLiteDataReader.Close();
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return result;
		}

		/// <summary>
		/// Writes the flag to every metadata row, since the UPDATE has no WHERE clause. The stored
		/// value is the text "True" or "False". Returns false on an error, without logging.
		/// </summary>
		public bool setIsLocalMacAddressUpdated(bool value)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string CommandText = "UPDATE " + sTBL_METADATA + " SET " + TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "='" + Convert.ToString(value) + "'";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				sQLiteCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return false;
		}

		/// <summary>
		/// Writes the status as quoted text to every metadata row. getServerMacAddressUpdateStatus
		/// reads it back through ToString and ToInt32.
		/// </summary>
		public bool setServerMacAddressUpdateStatus(int value)
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				string CommandText = "UPDATE " + sTBL_METADATA + " SET " + TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + "='" + Convert.ToString(value) + "'";
				sQLiteCommand = sQLiteConnection.CreateCommand();
				sQLiteCommand.CommandText = CommandText;
				sQLiteCommand.CommandTimeout = 0;
				sQLiteCommand.ExecuteNonQuery();
				return true;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}
			return false;
		}

		/// <summary>
		/// Returns the server address and port, or null when areServerSettingsAvailable reports
		/// none, the table has no rows, or anything fails.
		/// </summary>
		public SHIELD.ServerSettings getServerSettings()
		{
			SQLiteConnection sQLiteConnection = null;
			SQLiteCommand sQLiteCommand = null;
			try
			{
				sQLiteConnection = new SQLiteConnection(ConnectionString2);
				sQLiteConnection.Open();
				if (areServerSettingsAvailable())
				{
					SHIELD.ServerSettings serverSettings = null;
					string CommandText = "SELECT * FROM " + SERVER_SETTINGS_TABLE_NAME + ";";
					sQLiteCommand = sQLiteConnection.CreateCommand();
					sQLiteCommand.CommandText = CommandText;
					sQLiteCommand.CommandTimeout = 0;
					SQLiteDataReader reader = sQLiteCommand.ExecuteReader();
					// Each row replaces the previous object, so with several rows the last one
					// read wins.
					while (reader.Read())
					{
						string ip = reader[SHIELD.ServerSettings.COLUMN_NAMES.IP_ADDRESS].ToString();
						// The port is converted straight from the column value, so a non-numeric
						// value throws and the method returns null.
						int port = Convert.ToInt32(reader[SHIELD.ServerSettings.COLUMN_NAMES.PORT]);
						serverSettings = new SHIELD.ServerSettings(ip, port);
					}
					reader.Close();
					return serverSettings;
				}
				return null;
			}
			catch (Exception xe)
			{
			}
			finally
			{
				sQLiteConnection.Close();
				sQLiteConnection = null;
				sQLiteCommand = null;
			}

			return null;
		}

		/// <summary>
		/// Replaces the command's parameters with one unnamed parameter per value, in the given
		/// order, to fill the ? marks in the SQL. Clearing first is what lets one command be reused
		/// across loop passes. The parameters are built through the IDbCommand interface.
		/// </summary>
		private static void SetQueryParameters(SQLiteCommand command, params object[] values)
		{
			System.Data.IDbCommand dbCommand = command;
			dbCommand.Parameters.Clear();
			foreach (object value in values)
			{
				System.Data.IDbDataParameter parameter = dbCommand.CreateParameter();
				parameter.Value = value;
				dbCommand.Parameters.Add(parameter);
			}
		}
	}
}
