/*
 * Reads a decrypted test-paper XML file into a Test object and fills this instruction window from
 * it: question count, duration, marks, pause and calculator icons, expiry date and remaining
 * attempts. Remaining attempts are the paper's ExpiryCount minus the attempted count of the record
 * that DB_Helper returns for the paper Id. The expiry date and the remaining attempts decide
 * whether the start and resume buttons are enabled, and the stored status decides which of them is
 * shown. If reading or filling throws, objTest is cleared and the public TestPaperParseXml field
 * holds "ParseFailed" once construction ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PELRARA;
using SHIELD.TestPaper;
using System.Xml.Serialization;
using System.Xml;
using System.Windows.Threading;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestPlayerInstructions.xaml
    /// </summary>
    public partial class TestPlayerInstructions : Window
    {
        public bool validTestPaper = false;
        /// <summary>
        /// Stays empty on success and becomes "ParseFailed" when the outer try in ParseXML catches
        /// an exception.
        /// </summary>
        public string TestPaperParseXml = "";
        Test objTest = null;
        TESTS_TABLE tt = null;
        /// <summary>
        /// ParseXML runs after InitializeComponent because it writes into named controls that exist
        /// only once the XAML is loaded.
        /// </summary>
        public TestPlayerInstructions(string decryptedXmlFile)
        {
            InitializeComponent();
            ParseXML(decryptedXmlFile);
        }

        private void ParseXML(string path)
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Test),
                        new XmlRootAttribute("Test"));
                // A null XmlResolver stops the reader from fetching external DTDs or entities that
                // the file refers to.
                using (XmlTextReader reader = new XmlTextReader(path) { XmlResolver = null })
                    objTest = (Test)ser.Deserialize(reader);
                // With no questions, nothing is filled in and no failure is recorded, so the
                // controls keep their XAML defaults.
                if (objTest.Tests.TestPaper.Questions.Question.Count > 0)
                {
                    txtQuestions.Text = objTest.Tests.TestPaper.Questions.Question.Count.ToString();
                    // Convert.ToBoolean on a string accepts only "true" or "false" in any case,
                    // and other text throws into the outer catch.
                    if(Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming))
                        txtMinutes.Text = "-NA-";                    
                    else 
                        txtMinutes.Text = objTest.Tests.TestPaper.Duration;
                    
                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.CanBePaused))
                        imgCanBePaused.Source = new BitmapImage(new Uri(@".\Images\nopause.png", UriKind.Relative));
                    txtTotalMarks.Text = objTest.Tests.TestPaper.TotalMarks;
                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.Calculator))
                        imgcalculator.Source = new BitmapImage(new Uri(@".\Resources\Pictures\nocalculator.png", UriKind.Relative));
                    // The expiry must be month/day/year read with the invariant culture, and any
                    // other layout throws, so the whole parse fails.
                    DateTime testExpiresOn = DateTime.ParseExact(objTest.Tests.TestPaper.ExpiryDate, "M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    txtValidTillDay.Text = testExpiresOn.Day.ToString() + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(testExpiresOn.Month) + " " + testExpiresOn.Year.ToString();

                    try
                    {
                        // Starting at "0" means a failed lookup or conversion leaves zero
                        // attempts, which disables the buttons and turns the count red below.
                        txtRemainingAttempt.Text = "0";
                        // The record is fetched only while the field is still null.
                        if (tt == null)
                            tt = DB_Helper.getInstance().getTEST(objTest.Tests.TestPaper.Id);
                        // For example, ExpiryCount "3" and AttemptedCount 1 give "2". With no
                        // stored record the full ExpiryCount is shown.
                        if (tt != null)
                            txtRemainingAttempt.Text = Convert.ToString(Convert.ToInt32(objTest.Tests.TestPaper.ExpiryCount) - Convert.ToInt32(tt.AttemptedCount));
                        else
                            txtRemainingAttempt.Text = objTest.Tests.TestPaper.ExpiryCount;
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }

                    // The duration line is written only without question-level timing, and the +=
                    // below appends to whatever text is already there.
                    if (!Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming))
                        tbInstructionText.Text = "Total duration for the test : " + objTest.Tests.TestPaper.Duration + " minutes.\n";
                    tbInstructionText.Text += "Total marks for the test : " + objTest.Tests.TestPaper.TotalMarks + ".\n" +
                                      "Total number of questions : " + objTest.Tests.TestPaper.Questions.Question.Count.ToString() + ".\n" +
                                      "This test " + (Convert.ToBoolean(objTest.Tests.TestPaper.CanBePaused) ? "can be paused" : "cannot be paused") + ".\n" +
                                      "You " + (Convert.ToBoolean(objTest.Tests.TestPaper.Calculator) ? "can" : "cannot") + " use calculator for this test.";

                    if (Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming))
                        tbStrongWarning.Text = "Question level timing is enabled for the test.";

                    // The parsed expiry falls at midnight, so comparing it with Now disables the
                    // buttons for the whole expiry day. The red colouring below compares with
                    // Today and starts only the day after.
                    if (testExpiresOn < DateTime.Now || Convert.ToInt32(txtRemainingAttempt.Text) < 1)
                    {
                        btnStartTest.IsEnabled = false;
                        btnResumeTest.IsEnabled = false;
                    }
                    // Both buttons are hidden first so that exactly one of them is made visible
                    // below.
                    btnStartTest.Visibility = Visibility.Collapsed;
                    btnResumeTest.Visibility = Visibility.Collapsed;
                    
                    if (tt == null)
                        btnStartTest.Visibility = Visibility.Visible;
                    else
                    {
                        // A status of 1 shows Resume, while any other status, or no record at all,
                        // shows Start.
                        if (tt.Status == 1)
                            btnResumeTest.Visibility = Visibility.Visible;
                        else
                            btnStartTest.Visibility = Visibility.Visible;
                    }

                    if (testExpiresOn < DateTime.Today)
                    {
                        txtValidTillDay.Foreground = Brushes.Red;
                    }
                    // Zero or a negative count is shown in red.
                    if(!(Convert.ToInt32(txtRemainingAttempt.Text) > 0))
                        txtRemainingAttempt.Foreground = Brushes.Red;

                }
            }
            catch (Exception)
            {
                // Clearing objTest stops a partly read paper from being kept.
                objTest = null;
                TestPaperParseXml = "ParseFailed";
            }
        }

        /// <summary>
        /// DragMove throws unless the left button is down, which is why the button state is checked
        /// first.
        /// </summary>
        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
