using System.Collections.Generic;
using System.Xml.Serialization;

// A test paper: a package's decrypted .eml test file, or the file DynamicTestPaper writes; read
// and written with XmlSerializer: <Test><Tests><TestPaper>...<Questions><Question>...</Question>
// </Questions></TestPaper></Tests></Test>. Element names are the member names.
namespace SHIELD.TestPaper
{
    public class Test
    {
        public Tests Tests { get; set; }
    }

    public class Tests
    {
        public TestPaperHelpers TestPaper { get; set; }
    }

    public class TestPaperHelpers
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string CreatedBy { get; set; }
        public string NumberOfQuestions { get; set; }
        public string TotalMarks { get; set; }
        public string Duration { get; set; }
        public string Instructions { get; set; }
        public string CanBePaused { get; set; }
        public string Calculator { get; set; }
        public string QuestionLevelTiming { get; set; }
        public string ExpiryDate { get; set; }
        public string ExpiryCount { get; set; }
        public string SubmitResults { get; set; }
        public Questions Questions { get; set; }
    }

    public class Questions
    {
        [XmlElement("Question")]
        public List<Question> Question { get; set; } = new List<Question>();
    }

    public class Question
    {
        public string Id { get; set; }
        public string MaxMarks { get; set; }
        public string NegativeMarks { get; set; }
        public string QuestionType { get; set; }
        public string QuestionLevel { get; set; }

        // The question text: element <Question> inside <Question> (a C# member cannot share its
        // class's name).
        [XmlElement("Question")]
        public string _Question { get; set; }

        public string QuestionNumber { get; set; }
        public string QuestionImage { get; set; }
        public string QuestionUploadImageValue { get; set; }
        public string IsImageQuestion { get; set; }
        public string Answer { get; set; }
        public string Duration { get; set; }
        public string Year { get; set; }
        public string Is_answer_explanantion_has_image { get; set; }
        public string Answer_explanation_image_path { get; set; }
        public string Answer_explanation { get; set; }
        public string UrlAnswerExplanationValue { get; set; }
        public string UrlQuestionValue { get; set; }
        public string UserAnswer { get; set; }
        public string UserAnswerValue { get; set; }
        public Options Options { get; set; }

        // A question not yet shown is UnAttempted (neutral colour in the player, left out of the
        // marks); showing it makes it UnAnswered.
        public PELRARA.Utils.StQuestionStatus QuestionAttemptStatus { get; set; } = PELRARA.Utils.StQuestionStatus.UnAttempted;
    }

    public class Options
    {
        [XmlElement("Option")]
        public List<Option> Option { get; set; } = new List<Option>();
    }

    public class Option
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public string OptionImagePath { get; set; }
        public string IsOptionImage { get; set; }
    }
}
