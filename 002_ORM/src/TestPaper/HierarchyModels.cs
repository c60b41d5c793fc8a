using System.Collections.Generic;
using System.Xml.Serialization;

// A package's .Hierarchy files (Company.eml, Competitions.eml, Subjects.eml, Topics.eml,
// Subtopics.eml, Hierarchy.eml), read with XmlSerializer and saved into the hierarchy tables:
// <CompanyInfo><Company><Id/><Name/></Company>...</CompanyInfo> and so on. Element names are the
// member names; the repeated element sits directly in its wrapper.
namespace SHIELD.TestPaper
{
    public class CompanyInfo
    {
        [XmlElement("Company")]
        public List<Company> Company { get; set; } = new List<Company>();
    }

    public class Company
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class CompetitionInfo
    {
        [XmlElement("Competition")]
        public List<Competition> Competition { get; set; } = new List<Competition>();
    }

    public class Competition
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Company_id { get; set; }
    }

    public class Subjects
    {
        [XmlElement("Subject")]
        public List<Subject> Subject { get; set; } = new List<Subject>();
    }

    public class Subject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Competition_id { get; set; }
    }

    public class Topics
    {
        [XmlElement("Topic")]
        public List<Topic> Topic { get; set; } = new List<Topic>();
    }

    public class Topic
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Competition_id { get; set; }
        public string Subject_id { get; set; }
    }

    public class Subtopics
    {
        [XmlElement("Subtopic")]
        public List<Subtopic> Subtopic { get; set; } = new List<Subtopic>();
    }

    public class Subtopic
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Topic_id { get; set; }
    }

    public class Hierarchies
    {
        [XmlElement("Hierarchy")]
        public List<Hierarchy> Hierarchy { get; set; } = new List<Hierarchy>();
    }

    // One question's place: company > competition > subject > topic > sub-topic (the last two
    // may be empty).
    public class Hierarchy
    {
        public string Id { get; set; }
        public string Company_id { get; set; }
        public string Competition_id { get; set; }
        public string Subject_id { get; set; }
        public string Topic_id { get; set; }
        public string Sub_topic_id { get; set; }
        public string Question_id { get; set; }
    }
}
