using System.Collections.Generic;
using System.Xml.Serialization;

// A package's .QuestionBank/QuestionBank.eml, read with XmlSerializer and saved by
// DB_Helper.SaveQuestionAndOption: <QuestionBank><Question>...<Options><Option>...</Option>
// </Options></Question>...</QuestionBank>. Element names are the member names.
namespace SHIELD.QuestionBankHelpers
{
    public class QuestionBank
    {
        [XmlElement("Question")]
        public List<Question> Question { get; set; } = new List<Question>();
    }

    public class Question
    {
        public string Id { get; set; }
        public string question { get; set; }
        public string Type { get; set; }
        public string Difficulty_level { get; set; }
        public string Year { get; set; }
        public string Max_marks { get; set; }
        public string Negative_marks { get; set; }
        public string Answer { get; set; }
        public string Answer_value { get; set; }
        public string Duration { get; set; }
        public string Is_question_image { get; set; }
        public string Image_path { get; set; }
        public string Is_answer_explanantion_has_image { get; set; }
        public string Answer_explanation { get; set; }
        public string Answer_explanation_image_path { get; set; }
        public Options Options { get; set; }
    }

    public class Options
    {
        [XmlElement("Option")]
        public Option[] Option { get; set; }
    }

    public class Option
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public string Is_option_image { get; set; }
        public string Image_path { get; set; }
    }
}
