/*
 * Shows a pass or fail summary built from the counts and marks passed to the constructor. The
 * percentage is score divided by totalMarks times 100. A result of 40 or more is a pass shown in
 * green, and anything lower is a fail shown in red. Exceptions raised while filling the window are
 * logged rather than rethrown, so the window can open partly filled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestResults.xaml
    /// </summary>
    public partial class TestResults : Window
    {
        public TestResults(int totalQuestionCount, int questionsCorrect, float totalMarks, float score)
        {
            InitializeComponent();
            try
            {
                int questionsWrong = totalQuestionCount - questionsCorrect;
                // For example, a score of 18 out of 40 gives 45, which is a pass.
                float totalPercentage = (score / totalMarks) * 100.0f;
                if (totalPercentage >= 40.0f)
                {
                    txtTitle.Text = "YOU PASSED !";
                    txtTitle.Foreground = Brushes.Green;
                }
                else
                {
                    txtTitle.Text = "YOU FAILED !";
                    txtTitle.Foreground = Brushes.Red;
                }
                tbQuestionsCorrect.Text = questionsCorrect.ToString();
                tbQuestionsWrong.Text = (totalQuestionCount - questionsCorrect).ToString();
                // The "#.##" format prints nothing for zero, so zero is written directly as "0".
                // Other values lose trailing zeros: 45 gives "45", 33.333 gives "33.33" and 0.5
                // gives ".5".
                if(totalPercentage == 0.0)
                    tbPercentage.Text = totalPercentage.ToString();
                else
                    tbPercentage.Text = string.Format("{0:#.##}", totalPercentage);
                // Shows the raw score over the total, for example "(18/40)".
                tbTotalpercentage.Text = "(" + score.ToString() + "/" + totalMarks.ToString() + ")";
            }
            catch (System.Exception ex)
            {
                 PELRARA.Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
