using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using PELRARA;
using SHIELD;
using SHIELD.Helpers;
using SHIELD.TestPaper;
using Xunit;

namespace Program.Tests
{
    public class TestPaperJobTests : ImportedPackageTestBase
    {
        static string Q(string id, string number, string text) => "<Question><Id>" + id + "</Id><MaxMarks>4</MaxMarks><NegativeMarks>0</NegativeMarks><QuestionType>1</QuestionType>"
            + "<Question>" + text + "</Question><QuestionNumber>" + number + "</QuestionNumber><Answer>A</Answer><Options><Option><Id>1</Id><Value>A</Value></Option>"
            + "<Option><Id>2</Id><Value>B</Value></Option></Options></Question>";

        [Fact]
        public void Test_IsReadSavedWithScoresAndMarks_FoundInTheHistory_AndShownOnTheDashboard()
        {
            Import(Now - Day, Now + 30 * Day);
            string decrypted = Path.Combine(DataHome, "test.xml"), testFile = Path.Combine(Root, Pkg, ".tests", "Test1.eml");
            File.WriteAllText(decrypted, "<Test><Tests><TestPaper><Id>77</Id><Title>Optics and Mechanics</Title><TotalMarks>12</TotalMarks><Duration>30</Duration>"
                + "<CanBePaused>true</CanBePaused><Calculator>false</Calculator><QuestionLevelTiming>false</QuestionLevelTiming><ExpiryDate></ExpiryDate><Questions>"
                + Q("1", "1", "Focal length?") + Q("2", "2", "Momentum?") + Q("3", "3", "Refraction?") + "</Questions></TestPaper></Tests></Test>");

            // TestPlayer.ParseXML
            Test test;
            using (XmlReader reader = new XmlTextReader(decrypted))
                test = (Test)new XmlSerializer(typeof(Test), new XmlRootAttribute("Test")).Deserialize(reader);
            TestPaperHelpers paper = test.Tests.TestPaper;
            Assert.Equal(("Optics and Mechanics", 3, "Momentum?", 2), (paper.Title, paper.Questions.Question.Count, paper.Questions.Question[1]._Question, paper.Questions.Question[0].Options.Option.Count));
            foreach (var (question, answer) in paper.Questions.Question.Zip(new[] { "A", "B", "A" }, (q, a) => (q, a)))
            {
                question.UserAnswer = answer;
                question.QuestionAttemptStatus = Utils.StQuestionStatus.Answered;
            }

            // TestPlayer.SaveTest("finish") for a test taken the first time
            List<SHIELD.TestPaper.Question> questions = paper.Questions.Question;
            Assert.Null(Db.getTEST(paper.Id));
            var t = new TESTS_TABLE { ID = Convert.ToInt32(paper.Id), Name = paper.Title, Path = testFile, TotalMarks = Convert.ToInt32(Math.Round(Convert.ToDecimal(paper.TotalMarks))),
                PausedState = -1, RemainingTime = 0, Status = 3, AttemptedCount = 1,
                Score = (float)questions.Where(q => q.Answer == q.UserAnswer).Sum(q => -Convert.ToDouble(q.NegativeMarks) + Convert.ToDouble(q.MaxMarks)) };
            Assert.True(Db.addTestToDB(t));
            Assert.Null(Db.getTESTSCORES(paper.Id, 0));
            Assert.True(Db.addTESTSCORESToDB(new TESTS_SCORES_TABLE { TestID = t.ID, StudentLoginID = Db.getStudentLoginID(), Score = t.Score, TEST_MODE = 0, TestTakenDateTime = Now.ToString(), IsSubmittedToServer = 0 }));
            Assert.True(Db.deleteTestQUESTIONS(paper.Id));
            Assert.True(Db.addQUESTIONSToDB(questions.Select(q => new QUESTIONS_TABLE { Question = q._Question, QuestionNumber = Convert.ToInt32(q.QuestionNumber), UserAnswer = q.UserAnswer,
                UserAnswerValue = q.UserAnswerValue, Status = Convert.ToInt32(q.QuestionAttemptStatus), TestID = t.ID }).ToList()));
            List<HIERARCHY_TABLE> places = questions.Select(q => Db.getHierarchyForQuestion(q.Id)).GroupBy(p => p.ID).Select(g => g.First()).ToList();
            var marks = (from q in questions where q.QuestionAttemptStatus != Utils.StQuestionStatus.UnAttempted from h in places where h.QuestionID.ToString() == q.Id
                         select (h, a: Convert.ToDouble(q.MaxMarks), g: q.Answer == q.UserAnswer ? Convert.ToDouble(q.MaxMarks) : 0)).ToList();
            List<T> Marks<T>(Func<HIERARCHY_TABLE, (int, int, int)> key, Func<(int, int, int), string, string, T> row) =>
                marks.GroupBy(m => key(m.h)).Select(g => row(g.Key, g.Sum(m => m.a).ToString(), g.Sum(m => m.g).ToString())).ToList();
            Assert.True(Db.SaveCompetitionMarks(Marks(h => (h.CompetitionID, h.CompanyID, 0), (k, a, g) => new COMPETITION_TABLE { ID = k.Item1, CompanyID = k.Item2, AttemptedMarks = a, MarksGained = g })));
            Assert.True(Db.SaveSubjectMarks(Marks(h => (h.SubjectID, h.CompetitionID, 0), (k, a, g) => new SUBJECTS_TABLE { ID = k.Item1, CompetitionID = k.Item2, AttemptedMarks = a, MarksGained = g })));
            Assert.True(Db.SaveTopicMarks(Marks(h => (h.TopicID, h.CompetitionID, h.SubjectID),
                (k, a, g) => new TOPICS_TABLE { ID = k.Item1, CompetitionID = k.Item2, SubjectID = k.Item3, AttemptedMarks = a, MarksGained = g })));
            Assert.True(Db.SaveSubtopicMarks(Marks(h => (h.SubTopicID, h.TopicID, 0), (k, a, g) => new SUB_TOPICS_TABLE { ID = k.Item1, TopicID = k.Item2, AttemptedMarks = a, MarksGained = g })));

            TESTS_TABLE saved = Db.getTEST(paper.Id);
            Assert.Equal(("Optics and Mechanics", testFile, 3, -1, 8f, 12, 1), (saved.Name, saved.Path, saved.Status, saved.PausedState, saved.Score, saved.TotalMarks, saved.AttemptedCount));
            TESTS_SCORES_TABLE score = Db.getTESTSCORES(paper.Id, 0);
            Assert.Equal((77, "STU_3", 8f, 0), (score.TestID, score.StudentLoginID, score.Score, score.IsSubmittedToServer));
            Assert.Equal(new[] { "A", "B", "A" }, Db.getQUESTIONS(paper.Id).OrderBy(q => q.QuestionNumber).Select(q => q.UserAnswer));
            // FoldersNFilesAdapter marks the test file finished from its history (the file name, the file's path)
            Assert.Equal(3, Db.CheckForTestHistory("Test1", testFile));

            // the dashboard: score, rank (from the sync), recommendations and learning progress
            Assert.Equal(66, Db.getTestScoreForDashboard());
            Assert.True(Db.SaveCompetitionRanks(new COMPETITION_RANKS_TABLE { ID = 10, Name = "JEE", NumOfParticipants = 120, Rank = 7, UpdatedOn = Now }));
            Assert.Equal(("JEE", 7, 120), Db.getCompetitionRankForDashboard().Select(r => (r.Name, r.Rank, r.NumOfParticipants)).Single());
            clsRecommendations recommendation = Db.getRecommendationsForDashboard();
            Assert.Equal(((int)RecommendationType.topic, "Mechanics"), (recommendation.RecommendationType, recommendation.Text));
            ProgressModel competition = Db.getCompetitionWiseProgress().Single();
            Assert.Equal(("JEE", "66"), (competition.pTitle, competition.pValue));
            List<ProgressModel> subjects = Db.getSubjectWiseProgress(competition);
            Assert.Equal(new[] { ("Physics", "66"), ("Maths", "0") }, subjects.Select(p => (p.pTitle, p.pValue)));
            List<ProgressModel> topics = Db.getTopicWiseProgress(subjects[0]);
            Assert.Equal(new[] { ("Optics", "100"), ("Mechanics", "0") }, topics.Select(p => (p.pTitle, p.pValue)));
            Assert.Equal(("Lenses", "100"), Db.getSubTopicWiseProgress(topics[0]).Select(p => (p.pTitle, p.pValue)).Single());
        }

        [Fact]
        public void DynamicTestPaper_FindsTheBanksQuestionsByHierarchyYearAndTiming_WithTheirOptions()
        {
            Import(Now - Day, Now + 30 * Day);
            IEnumerable<int> Ids(string company, string competition, string subject, string topic, string subtopic, bool previousYears = false, bool timed = false) =>
                Db.getQuestionsForDynamicTestPaper(company, competition, subject, topic, subtopic, previousYears, timed).Select(q => q.ID).OrderBy(i => i);

            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids("-1", "-1", "-1", "-1", "-1"));
            Assert.Equal(new[] { 1, 2, 3 }, Ids("1", "10", "100", "-1", "-1"));
            Assert.Equal(new[] { 1, 3 }, Ids("1", "10", "100", "1000", "-1"));
            Assert.Equal(new[] { 1 }, Ids("1", "10", "100", "1000", "5000"));
            Assert.Equal(new[] { 4 }, Ids("1", "10", "101", "-1", "-1"));
            Assert.Equal(new[] { 1, 3 }, Ids("-1", "-1", "-1", "-1", "-1", previousYears: true));
            Assert.Equal(new[] { 1 }, Ids("-1", "-1", "-1", "-1", "-1", timed: true));
            QUESTION_BANK_TABLE four = Db.getQuestionsForDynamicTestPaper("1", "10", "101", "-1", "-1", false, false).Single();
            Assert.Equal(("Roots?", "B", 1f, 3), (four.Question, four.Answer, four.NegativeMarks, four.DifficultyLevel));
            Assert.Equal(new[] { (1, "A"), (2, "B") }, Db.getQuestionOptions("4").Select(o => (o.Id, o.Value)));

            // a package whose licence is not enabled gives no questions
            Db.UpdateLicenseStatus(new List<StudentLicenseEnabledResponse> { new StudentLicenseEnabledResponse { ActivationCode = Code, Status = 1, PkgDeviceConnectedToServerOn = Now } });
            Assert.Empty(Ids("-1", "-1", "-1", "-1", "-1"));
        }

        [Fact]
        public void TestScoresAndMarksSaves_ReportFailure_WhenTheDatabaseFileIsMissing()
        {
            DB_Helper db = Db;
            File.Delete(Path.Combine(DataHome, "ispw_SHIELD.db"));
            var test = new TESTS_TABLE { ID = 77, Name = "Optics and Mechanics", Path = "Test1.eml", Status = 3, PausedState = -1, TotalMarks = 12, AttemptedCount = 1 };
            Assert.False(db.addTestToDB(test));
            Assert.False(db.UpdateTest(test));
            var score = new TESTS_SCORES_TABLE { TestID = 77, StudentLoginID = "STU_3", TestTakenDateTime = Now.ToString() };
            Assert.False(db.addTESTSCORESToDB(score));
            Assert.False(db.UpdateTESTSCORES(score));
            Assert.False(db.SaveSubjectMarks(new List<SUBJECTS_TABLE>()));
            Assert.False(db.SaveTopicMarks(new List<TOPICS_TABLE>()));
            Assert.False(db.SaveSubtopicMarks(new List<SUB_TOPICS_TABLE>()));
        }
    }
}
