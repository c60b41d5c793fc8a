/*
 * Holds five question counters for a test player and tells bound listeners when any of them
 * changes. Each setter stores a new value and then calls OnPropertyChanged with its own property
 * name, which raises PropertyChanged. The counters are independent, so nothing here keeps answered
 * plus unanswered equal to the total.
 */
using System.ComponentModel;

namespace PELRARA
{
    public class TestPlayerModel : INotifyPropertyChanged
    {
        private int _TotalQuestionCount;
        public int TotalQuestionCount
        {
            get { return _TotalQuestionCount; }
            set
            {
                // Assigning the same value again raises no event. Setting TotalQuestionCount from
                // 20 to 20 is silent, while 20 to 21 notifies once.
                if (_TotalQuestionCount != value)
                {
                    _TotalQuestionCount = value;
                    // The string passed must match the property name exactly, because listeners
                    // compare it with PropertyName. Renaming the property means changing this
                    // literal too.
                    OnPropertyChanged("TotalQuestionCount");
                }
            }
        }

        private int _NoOfQuestionsAnswered;
        public int NoOfQuestionsAnswered
        {
            get { return _NoOfQuestionsAnswered; }
            set
            {
                if (_NoOfQuestionsAnswered != value)
                {
                    _NoOfQuestionsAnswered = value;
                    OnPropertyChanged("NoOfQuestionsAnswered");
                }
            }
        }

        private int _NoOfQuestionsUnAnswered;
        public int NoOfQuestionsUnAnswered
        {
            get { return _NoOfQuestionsUnAnswered; }
            set
            {
                if (_NoOfQuestionsUnAnswered != value)
                {
                    _NoOfQuestionsUnAnswered = value;
                    OnPropertyChanged("NoOfQuestionsUnAnswered");
                }
            }
        }

        private int _NoOfQuestionsReviewed;
        public int NoOfQuestionsReviewed
        {
            get { return _NoOfQuestionsReviewed; }
            set
            {
                if (_NoOfQuestionsReviewed != value)
                {
                    _NoOfQuestionsReviewed = value;
                    OnPropertyChanged("NoOfQuestionsReviewed");
                }
            }
        }

        private int _NoOfQuestionsUnAttempted;
        public int NoOfQuestionsUnAttempted
        {
            get { return _NoOfQuestionsUnAttempted; }
            set
            {
                if (_NoOfQuestionsUnAttempted != value)
                {
                    _NoOfQuestionsUnAttempted = value;
                    OnPropertyChanged("NoOfQuestionsUnAttempted");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The delegate is copied to a local first, so a listener removed between the null
            // check and the call cannot leave the call made on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
