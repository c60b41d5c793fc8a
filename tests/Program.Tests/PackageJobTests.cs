using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Finisar.SQLite;
using PELRARA;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using Xunit;
using Decrypter = zenmelor.decrypter;

namespace Program.Tests
{
    /// <summary>
    /// A student logged in, a package activated on this device (the token row, conf and license as VerifyToken leaves
    /// them) and imported as Adapter.startImportingPackage and doneImportingPackage do. The package "Physics" sits on a
    /// drive folder (Root); its media row is named as on Windows ("\Physics\lesson1.eum").
    /// </summary>
    public abstract class ImportedPackageTestBase : ProgramTestBase
    {
        protected const string Pkg = "Physics", Code = "ABCD-EFGH-IJKL-MNOP", Token = DecrypterFiles.PkgToken, Lesson = "\\" + Pkg + "\\lesson1.eum";
        protected static readonly long Now = DateTimeOffset.Now.ToUnixTimeMilliseconds(), Day = 86400000L;
        protected readonly string Root;
        protected string LessonFile => Path.Combine(Root, Pkg, "lesson1.eum");
        private protected static DB_Helper Db => DB_Helper.getInstance();

        protected ImportedPackageTestBase() => Directory.CreateDirectory(Path.Combine(Root = Path.Combine(DataHome, "drive"), Pkg));

        protected static T Xml<T>(string root, string xml) => (T)new XmlSerializer(typeof(T), new XmlRootAttribute(root)).Deserialize(new StringReader(xml));

        /// <summary>&lt;root&gt;&lt;item&gt;&lt;field&gt;value&lt;/field&gt;...&lt;/item&gt;...&lt;/root&gt;, one row of comma-separated values per item.</summary>
        protected static string Rows(string root, string item, string fields, params string[] rows) => "<" + root + ">" + string.Concat(rows.Select(r =>
            "<" + item + ">" + string.Concat(fields.Split(',').Zip(r.Split(','), (f, v) => "<" + f + ">" + v + "</" + f + ">")) + "</" + item + ">")) + "</" + root + ">";

        /// <summary>Records a package whose conf holds the given dates, as the import does (setPkgValidity, addPackagetoDB).</summary>
        protected void Record(string name, string conf)
        {
            DecrypterFiles.NewConvertAndAdd(Root).writePackageConfiguration(Root, conf, DecrypterFiles.SecKey);
            Assert.True(Decrypter.ConvertAndAdd.setPkgValidity(Root, Db.getSecurityKey(Token)));
            Assert.True(Db.addPackagetoDB(new Package(name, Root, Utils.Millis.ToString(), true, "YetToBeDecided", Decrypter.ConvertAndAdd.getStartDate(), Decrypter.ConvertAndAdd.getExpiryDate())));
        }

        /// <summary>The package's import after its activation; returns the package id.</summary>
        protected int Import(long start, long expiry)
        {
            Assert.True(Db.createStudentProfile(new StudentProfile("STU_3", "Asha", "asha@example.com", "5550001", "", "pwd1")));
            Assert.True(Db.insertTokenDetails(Token, DecrypterFiles.SecKey, Code));
            var convertAndAdd = new Decrypter.ConvertAndAdd(Root, Db.getStudentLoginID(), Db.getStudentLoginPassword(), Db.getServerSettings().getIP(), Db.getServerSettings().getPort(), "Windows", "Windows-Build");
            convertAndAdd.writePackageConfiguration(Root, "StartDate:" + start + "-ExpiryDate:" + expiry, DecrypterFiles.SecKey);
            convertAndAdd.writeLicense(Root, Code);
            File.WriteAllBytes(Path.Combine(Root, "openlimit"), Decrypter.utils.Utils.commonEncryptionToBytes("2"));
            DecrypterFiles.WriteOriginal(Path.Combine(Root, Pkg), "lesson1.eum", "Lesson1");

            Assert.Equal(1, convertAndAdd.startReEncryption(Utils.GetMACAddress(null), LessonFile, Token, Code));
            Decrypter.MediaRecord record = convertAndAdd.getMediaRecord();
            Assert.True(Db.addMediaItemToDB(new MediaRecord { filePath = Lesson, title = record.getTitle().Split('\\').Last(), thumbname = "\\.thumbs\\Physics\\lesson1_eum.png",
                key = record.getKey(), token = record.getToken(), enabled = true, PackageID = -1 }));
            Assert.True(Decrypter.ConvertAndAdd.setPkgValidity(Root, Db.getSecurityKey(Token)));
            var package = new Package(Pkg, Root, Utils.Millis.ToString(), true, "YetToBeDecided", Decrypter.ConvertAndAdd.getStartDate(), Decrypter.ConvertAndAdd.getExpiryDate())
            { OpenLimit = Convert.ToInt32(convertAndAdd.getOpenLimit(Path.Combine(Root, "openlimit"))) };
            Assert.True(Db.addPackagetoDB(package));
            int id = Db.getPackageFromDB(Pkg, Root).getId();
            Assert.True(Db.update_TOKENS_TABLE_PackageID_ByID(Db.getLastTokenID(), id));
            Assert.True(Db.update_media_PackageID_By_token(Token, id.ToString()));

            // doneImportingPackage: SaveHierarchyFiles, SaveQuestionBankFiles (each file decrypted and read with XmlSerializer)
            Assert.True(Db.SaveCompany(Xml<CompanyInfo>("CompanyInfo", Rows("CompanyInfo", "Company", "Id,Name", "1,Board")).Company));
            Assert.True(Db.SaveCompetition(Xml<CompetitionInfo>("CompetitionInfo", Rows("CompetitionInfo", "Competition", "Id,Name,Company_id", "10,JEE,1")).Competition));
            Assert.True(Db.SaveSubject(Xml<Subjects>("Subjects", Rows("Subjects", "Subject", "Id,Name,Competition_id", "100,Physics,10", "101,Maths,10")).Subject));
            Assert.True(Db.SaveTopic(Xml<Topics>("Topics", Rows("Topics", "Topic", "Id,Name,Competition_id,Subject_id", "1000,Optics,10,100", "1001,Mechanics,10,100", "1010,Algebra,10,101")).Topic));
            Assert.True(Db.SaveSubtopic(Xml<Subtopics>("Subtopics", Rows("Subtopics", "Subtopic", "Id,Name,Topic_id", "5000,Lenses,1000")).Subtopic));
            Assert.True(Db.SaveHierarchy(Xml<Hierarchies>("Hierarchies", Rows("Hierarchies", "Hierarchy", "Id,Company_id,Competition_id,Subject_id,Topic_id,Sub_topic_id,Question_id",
                "1,1,10,100,1000,5000,1", "2,1,10,100,1001,,2", "3,1,10,100,1000,,3", "4,1,10,101,1010,,4")).Hierarchy));
            string options = "<Options>" + Rows("x", "Option", "Id,Value,Is_option_image,Image_path", "1,A,false,", "2,B,false,").Replace("<x>", "").Replace("</x>", "") + "</Options>";
            string bank = Rows("QuestionBank", "Question", "Id,question,Type,Difficulty_level,Year,Max_marks,Negative_marks,Answer,Answer_value,Duration,Is_question_image,Image_path,Is_answer_explanantion_has_image,Answer_explanation,Answer_explanation_image_path",
                "1,Focal length?,1,2,2019,4,0,A,A,60,false,,false,f = R/2,", "2,Momentum?,1,1,,4,0,A,A,0,false,,false,p = mv,",
                "3,Refraction?,1,2,2020,4,0,A,A,0,false,,false,Snell,", "4,Roots?,1,3,,4,1,B,B,0,false,,false,x = 2,").Replace("</Question>", options + "</Question>");
            Assert.True(Db.SaveQuestionAndOption(Xml<SHIELD.QuestionBankHelpers.QuestionBank>("QuestionBank", bank).Question, Path.Combine(Root, ".QuestionBank"), id));
            return id;
        }

        /// <summary>Runs statements straight on the database file (for what no program method reads back); the last one's value.</summary>
        protected object Sql(string sql)
        {
            var connection = new SQLiteConnection("Data Source=" + Path.Combine(DataHome, "ispw_SHIELD.db") + ";New=False;");
            connection.Open();
            try
            {
                SQLiteCommand command = connection.CreateCommand();
                object value = null;
                foreach (string statement in sql.Split(';').Where(s => s.Trim() != ""))
                {
                    command.CommandText = statement;
                    value = command.ExecuteScalar();
                }
                return value;
            }
            finally { connection.Close(); }
        }
    }

    public class PackageJobTests : ImportedPackageTestBase
    {
        [Fact]
        public void Import_ReEncryptsForThisDevice_JoinsPackageMediaAndToken_DecryptsToTheOriginal_AndSavesHierarchyAndQuestionBank()
        {
            int id = Import(Now - Day, Now + 30 * Day);

            Assert.Equal("*=*", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(LessonFile), 0, 3));
            Package package = Db.getPackageFromDB(Pkg, Root);
            Assert.Equal(((Now - Day).ToString(), (Now + 30 * Day).ToString()), (package.getStartDate(), package.getExpiryDate()));
            Assert.Equal(id, Db.getPackageID(Pkg, Root));
            Assert.Equal(new List<int> { id }, Db.getPackageID(Code));                       // token -> package
            Assert.Equal(Code, Db.GetPackageLicenseByPackageID(Pkg, Root));
            Assert.Equal(id.ToString(), Convert.ToString(Sql("SELECT PackageID FROM MEDIA_TABLE")));  // media -> package
            Assert.Equal(DecrypterFiles.SecKey, Db.GetPackageSKAndToken(Pkg, Root)["SECURITY_KEY"]);
            Assert.True(Db.isPackageEnabled(Pkg, Root));

            // FoldersNFilesAdapter's decryption: the media row's key must be this device, the token gives the security key
            MediaRecord media = Db.getMediaRecord(Lesson);
            Assert.Equal(("Lesson1", Token, Utils.GetMACAddress()), (media.title, media.token, media.key));
            java.io.File file = new Decrypter.DecryptAndPlay(LessonFile).decryptFile(Path.Combine(DataHome, "out.mp3"), Db.getSecurityKey(media.token), media.key, media.key);
            Assert.Equal(DecrypterFiles.Content(), File.ReadAllBytes(file.getAbsolutePath()));
            Assert.Equal(Code, Db.getActivationCode(media.token));

            Assert.Equal("Board", Db.getCompanies().Single().Name);
            Assert.Equal("JEE", Db.getCompetitions("1").Single().Name);
            Assert.Equal(new[] { "Physics", "Maths" }, Db.getSubjects("10").Select(s => s.Name));
            Assert.Equal(new[] { "Optics", "Mechanics" }, Db.getTopics("10", "100").Select(t => t.Name));
            Assert.Equal("Lenses", Db.getSubtopics("1000").Single().Name);
            HIERARCHY_TABLE h = Db.getHierarchyForQuestion("2");
            Assert.Equal((1, 10, 100, 1001, 0), (h.CompanyID, h.CompetitionID, h.SubjectID, h.TopicID, h.SubTopicID));
            QUESTION_BANK_TABLE q = Db.getQuestion("1");
            Assert.Equal(("Focal length?", 2019, 60f, 4f, id), (q.Question, q.Year, q.Duration, q.MaxMarks, q.PackageID));
        }

        [Fact]
        public void Opening_ChecksTheDates_TheLicenceAndTheOpenLimit()
        {
            Import(Now - Day, Now + 30 * Day);
            Assert.Equal(1, Db.isPackageValidToOpenNew(Pkg, Root).resultCode);
            Record("Future", "StartDate:" + (Now + 3 * Day) + "-ExpiryDate:" + (Now + 30 * Day));
            Record("Expired", "StartDate:" + (Now - 30 * Day) + "-ExpiryDate:" + (Now - 3 * Day));
            Record("NoExpiry", "NoExpiry:" + (Now - 60 * Day));
            Record("StartOnly", "StartDate:" + (Now - Day));
            Record("StartsLater", "StartDate:" + (Now + 3 * Day));
            Result future = Db.isPackageValidToOpenNew("Future", Root), expired = Db.isPackageValidToOpenNew("Expired", Root), later = Db.isPackageValidToOpenNew("StartsLater", Root);
            Assert.Equal((0, 0, 1, 1, 0), (future.resultCode, expired.resultCode, Db.isPackageValidToOpenNew("NoExpiry", Root).resultCode,
                Db.isPackageValidToOpenNew("StartOnly", Root).resultCode, later.resultCode));
            Assert.StartsWith("This package is accessible from", future.Message);
            Assert.StartsWith("This package is accessible from " + DateTimeOffset.FromUnixTimeMilliseconds(Now + 3 * Day).LocalDateTime.ToString("dd-MMM-yyyy") + ".", later.Message);

            // the licence sync (CheckStudentBulkLicenseEnabled) says the licence is not enabled
            Db.UpdateLicenseStatus(new List<StudentLicenseEnabledResponse> { new StudentLicenseEnabledResponse { ActivationCode = Code, Status = 1, PkgDeviceConnectedToServerOn = Now } });
            Assert.False(Db.isPackageEnabled(Pkg, Root));

            // fnValidateFileOpen refuses when ReviewCount + 1 >= the limit; reading to the end counts one review
            Assert.Equal((2, -1), (Db.getPackageOpenLimit(Pkg, Root), Db.getFileReviewCount(Lesson)));
            Db.saveFileReadingStatus(Lesson, 10, 10);
            Db.saveFileReadingStatus(Lesson, 10, 10);
            Assert.Equal(1, Db.getFileReviewCount(Lesson));
            Assert.True(Db.UpdatePackageOpenLimit(Pkg, Root));
            Assert.Equal(4, Db.getPackageOpenLimit(Pkg, Root));
        }

        [Fact]
        public void Removing_DropsThePackageWithItsMediaAndTokens_AndThePackageListShowsEachPackagesDates()
        {
            Import(Now - Day, Now + 30 * Day);
            Record("Chemistry", "StartDate:" + (Now - 10 * Day) + "-ExpiryDate:" + (Now + 90 * Day));   // on the same drive
            string D(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.ToString("dd-MM-yyyy");

            Assert.Equal(new[] { Pkg, "Chemistry" }, Db.getImportedPackagesList().Select(p => p.getName()));
            Assert.Equal(new List<string> { D(Now - Day), D(Now + 30 * Day) }, Db.getStartNExpiryDate(Pkg, Root));
            Assert.Equal(new List<string> { D(Now - 10 * Day), D(Now + 90 * Day) }, Db.getStartNExpiryDate("Chemistry", Root));

            Assert.True(Db.deletePackageAndMedia(Pkg, Root));
            Assert.Equal("Chemistry", Db.getImportedPackagesList().Single().getName());
            Assert.Null(Db.getMediaRecord(Lesson));
            Assert.Null(Db.getSecurityKey(Token));
        }

        [Fact]
        public void Removing_APackageWhoseNameHasAnApostropheOrAnUnderscore_DropsItsRowAndItsMediaOnly()
        {
            Assert.True(Db.insertTokenDetails(Token, DecrypterFiles.SecKey, Code));
            foreach (string name in new[] { "Rahul's_Maths", "Rahul'sXMaths" })
            {
                Record(name, "StartDate:" + (Now - Day) + "-ExpiryDate:" + (Now + Day));
                Assert.True(Db.addMediaItemToDB(new MediaRecord { filePath = "\\" + name + "\\lesson1.eum", title = "lesson1.eum", thumbname = "", key = Utils.GetMACAddress(), token = Token, enabled = true, PackageID = -1 }));
            }

            Assert.True(Db.deletePackageAndMedia("Rahul's_Maths", Root));
            Assert.Equal("Rahul'sXMaths", Db.getImportedPackagesList().Single().getName());
            Assert.Equal((false, true), (Db.isMediaExists("\\Rahul's_Maths\\lesson1.eum"), Db.isMediaExists("\\Rahul'sXMaths\\lesson1.eum")));
            Assert.True(Db.fnDeletePackage("Rahul'sXMaths", Root));
            Assert.Empty(Db.getImportedPackagesList());
        }

        [Fact]
        public void MovedPackage_IsFoundByNameAtItsNewPath()
        {
            Assert.True(Db.insertTokenDetails(Token, DecrypterFiles.SecKey, Code));
            Record(Pkg, "StartDate:" + (Now - Day) + "-ExpiryDate:" + (Now + Day));
            Record("Chemistry", "StartDate:" + (Now - Day) + "-ExpiryDate:" + (Now + Day));
            string moved = Path.Combine(DataHome, "moved");

            Assert.True(Db.UpdatePackagePathDB(Pkg, moved));
            Package package = Db.getPackageFromDB(Pkg);
            Assert.Equal((Pkg, moved), (package.getName(), package.getPath()));
            Assert.Equal(Root, Db.getPackageFromDB("Chemistry").getPath());
        }

        [Fact]
        public void ReadingProgress_IsSavedReadBackAndShownOnTheDashboardAndByMediaType()
        {
            Import(Now - Day, Now + 30 * Day);
            MediaRecord status = Db.getFileReadingStatus(Lesson);
            Assert.Equal((0, 0), (status.totalDuration, status.completedDuration));

            Assert.True(Db.saveFileReadingStatus(Lesson, 100, 60));
            Assert.True(Db.saveFileReadingStatus(Lesson, 100, 20));         // opened again and closed earlier: the farthest point stays
            status = Db.getFileReadingStatus(Lesson);
            Assert.Equal((100, 60), (status.totalDuration, status.completedDuration));
            Assert.Equal(60, Db.getReadingProgressForDashboard());
            Assert.Equal("60", Db.getMediaTypeWiseProgress().Single(p => p.pType == "AUDIOs").pValue);
            Assert.Equal(new[] { "0", "0", "0", "0" }, Db.getMediaTypeWiseProgress().Where(p => p.pType != "AUDIOs").Select(p => p.pValue));
            var file = Db.getMediaTypeWiseProgress("AUDIOs").Single();
            Assert.Equal((Lesson, "file", "60"), (file.pTitle, file.pType, file.pValue));

            Assert.True(Db.saveFileReadingStatus(Lesson, 100, 100));        // read to the end
            Assert.Equal((0, 100), (Db.getFileReviewCount(Lesson), Db.getReadingProgressForDashboard()));
            Assert.Equal("100", Db.getMediaTypeWiseProgress("AUDIOs").Single().pValue);

            const string lesson2 = "\\" + Pkg + "\\lesson2.eum";           // closed before its length was known
            Assert.True(Db.addMediaItemToDB(new MediaRecord { filePath = lesson2, title = "Lesson2", thumbname = "", key = Utils.GetMACAddress(null), token = Token, enabled = true, PackageID = -1 }));
            Assert.True(Db.saveFileReadingStatus(lesson2, 0, 0));
            Assert.Equal(50, Db.getReadingProgressForDashboard());
            Assert.Equal("50", Db.getMediaTypeWiseProgress().Single(p => p.pType == "AUDIOs").pValue);
        }

        [Fact]
        public void Hierarchy_KeepsSavedNamesUnlessOverwritten_AndABatchWithABadRowSavesNothing()
        {
            Import(Now - Day, Now + 30 * Day);
            Assert.True(Db.SaveCompany(Xml<CompanyInfo>("CompanyInfo", Rows("CompanyInfo", "Company", "Id,Name", "1,Renamed")).Company, false));
            Assert.Equal("Board", Db.getCompany("1").Name);

            Assert.False(Db.SaveCompany(Xml<CompanyInfo>("CompanyInfo", Rows("CompanyInfo", "Company", "Id,Name", "2,Council", ",Unnamed")).Company));
            Assert.Null(Db.getCompany("2"));
            Assert.False(Db.SaveCompetition(Xml<CompetitionInfo>("CompetitionInfo", Rows("CompetitionInfo", "Competition", "Id,Name,Company_id", "11,NEET,1", ",Unnamed,1")).Competition));
            Assert.Null(Db.getCompetition("11"));
        }

        [Fact]
        public void LiveEvents_SyncedForThePackagesActivationCode_AreListedForThatPackage()
        {
            Import(Now - Day, Now + 30 * Day);
            Db.deleteLiveStream();
            Db.SaveLiveStreamDetails(new List<LiveStreamDetails>
            {
                new LiveStreamDetails { activationCode = Code, liveId = 5, subject = "Optics", description = "Live class", date = Now + Day, timeFrom = "10:00", timeTo = "11:00",
                    sourceProvider = 1, liveUrl = "https://live.example/5", status = 1, playerUrl = "https://player.example/5" },
                new LiveStreamDetails { activationCode = "ZZZZ-ZZZZ-ZZZZ-ZZZZ", liveId = 6, subject = "Other", description = "", date = Now, timeFrom = "", timeTo = "",
                    sourceProvider = 1, liveUrl = "https://live.example/6", status = 1, playerUrl = "" },
            });

            LiveStreamDetails live = Db.getLiveStreamDetailsForPackage(Db.getPackageID(Pkg, Root).ToString()).Single();
            Assert.Equal((5, "Optics", "Live class", Now + Day, "10:00", "11:00", 1, "https://live.example/5", "https://player.example/5"),
                (live.liveId, live.subject, live.description, live.date, live.timeFrom, live.timeTo, live.sourceProvider, live.liveUrl, live.playerUrl));
        }

        [Fact]
        public void HierarchyAndQuestionBankFiles_WithABadEntry_AreNotSavedInPart_AndKeepTheRowsTheyWouldReplace()
        {
            int id = Import(Now - Day, Now + 30 * Day);
            Assert.False(Db.SaveSubject(Xml<Subjects>("Subjects", Rows("Subjects", "Subject", "Id,Name,Competition_id", "102,Chemistry,10", "103,Biology,")).Subject));
            Assert.False(Db.SaveTopic(Xml<Topics>("Topics", Rows("Topics", "Topic", "Id,Name,Competition_id,Subject_id", "1020,Bonds,10,101", "1021,Cells,10,")).Topic));
            Assert.False(Db.SaveSubtopic(Xml<Subtopics>("Subtopics", Rows("Subtopics", "Subtopic", "Id,Name,Topic_id", "5001,Mirrors,1000", "5002,Prisms,")).Subtopic));
            Assert.False(Db.SaveHierarchy(Xml<Hierarchies>("Hierarchies", Rows("Hierarchies", "Hierarchy", "Id,Company_id,Competition_id,Subject_id,Topic_id,Sub_topic_id,Question_id",
                "5,1,10,100,1000,,5", "6,,10,100,1000,,6")).Hierarchy));
            Assert.Null(Db.getHierarchy("5"));

            // a question without its marks, and one whose option has no image flag: the rows they replace stay
            const string fields = "Id,question,Type,Difficulty_level,Year,Max_marks,Negative_marks,Answer,Answer_value,Duration,Is_question_image,Image_path,Is_answer_explanantion_has_image,Answer_explanation,Answer_explanation_image_path";
            string options = "<Options>" + Rows("x", "Option", "Id,Value,Is_option_image,Image_path", "1,A,false,", "2,B,,").Replace("<x>", "").Replace("</x>", "") + "</Options>";
            string bank = Rows("QuestionBank", "Question", fields, "1,Focal length?,1,2,2019,,0,A,A,60,false,,false,f = R/2,").Replace("</Question>", "<Options></Options></Question>");
            Assert.False(Db.SaveQuestionAndOption(Xml<SHIELD.QuestionBankHelpers.QuestionBank>("QuestionBank", bank).Question, Path.Combine(Root, ".QuestionBank"), id));
            Assert.Equal("Focal length?", Db.getQuestion("1").Question);
            bank = Rows("QuestionBank", "Question", fields, "2,Momentum?,1,1,,4,0,A,A,0,false,,false,p = mv,").Replace("</Question>", options + "</Question>");
            Assert.False(Db.SaveQuestionAndOption(Xml<SHIELD.QuestionBankHelpers.QuestionBank>("QuestionBank", bank).Question, Path.Combine(Root, ".QuestionBank"), id));
            Assert.Equal(new[] { "A", "B" }, Db.getQuestionOptions("2").Select(o => o.Value));
        }

        [Fact]
        public void HierarchyAndQuestionBankSaves_ReportFailure_WhenTheDatabaseFileIsMissing()
        {
            DB_Helper db = Db;
            File.Delete(Path.Combine(DataHome, "ispw_SHIELD.db"));
            Assert.False(db.SaveSubject(new List<Subject>()));
            Assert.False(db.SaveTopic(new List<Topic>()));
            Assert.False(db.SaveSubtopic(new List<Subtopic>()));
            Assert.False(db.SaveHierarchy(new List<Hierarchy>()));
            Assert.False(db.SaveQuestionAndOption(new List<SHIELD.QuestionBankHelpers.Question>(), Path.Combine(Root, ".QuestionBank"), 1));
        }

        [Fact]
        public void FolderListing_PutsANameBeforeTheLongerNamesItBegins()
        {
            IComparer<string> comparer = new NaturalSortComparer<string>(true);
            Assert.Equal(new[] { "Chapter", "Chapter 2", "Chapter 10" }, new[] { "Chapter 10", "Chapter", "Chapter 2" }.OrderBy(n => n, comparer));
        }

        [Fact]
        public void BrowserPlayers_BlockCtrlC_WhileNumLockIsOn()
        {
            bool isShortcut = false;
            var numLockOn = (CefSharp.CefEventFlags)(1 << 8);
            Assert.True(new CustomKeyboardHandler().OnPreKeyEvent(null, null, default(CefSharp.KeyType), 67, 0, CefSharp.CefEventFlags.ControlDown | numLockOn, false, ref isShortcut));
        }
    }
}
