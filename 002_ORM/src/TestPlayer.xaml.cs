/*
 * Runs one test paper in a full-screen WPF window. The constructor deserializes the question XML
 * and builds one navigation button per question. Window_Loaded restores any paused attempt from
 * the database, binds the current question, and starts the countdown and the two screen-check
 * timers. Every move between questions goes through NavigateToQuestion: it saves the on-screen
 * answer into the current Question, clears the question area and rebuilds it with
 * BindQuestionDetails. Pause, finish and time-out all reach ShowTestSummary, which runs SaveTest
 * on a BackgroundWorker and then either closes the window or shows TestResults; its review mode
 * reuses the same binding code read-only. PrintScreen is blocked through hot keys and a low-level
 * keyboard hook, and a one-second timer pauses and closes the test when the Aero, monitor or
 * screen-recorder checks fail.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Globalization;
using SHIELD.TestPaper;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics;
using System.ComponentModel;
using SHIELD;
using SHIELD.Helpers;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for TestPlayer.xaml
    /// </summary>
    public partial class TestPlayer : Window
    {
        /// <summary>
        /// One-second timer that drives the Aero, monitor and screen-recorder checks in timer_Tick.
        /// It is static, so every TestPlayer instance shares it, and Window_Closing stops it and
        /// sets it to null.
        /// </summary>
        static DispatcherTimer timer = null;
        /// <summary>
        /// Parses the hex colour string in the constructor into the light grey brush below. It is
        /// released in Window_Closed.
        /// </summary>
        private BrushConverter converter = null;
        /// <summary>
        /// Light grey brush used for questions that are neither answered, unanswered nor marked,
        /// and for unmarking a question. GetColor returns it as its default case.
        /// </summary>
        private Brush brush = null;
        /// <summary>
        /// Countdown timer built by CountDownTimer. It is replaced on every call, and it is stopped
        /// before pausing, submitting or entering review.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// Confirmation dialog for pause and finish. It is non-null only while a summary is
        /// pending, and the Yes and No handlers set it back to null.
        /// </summary>
        private TestPlayerMessageBox objTPMB = null;
        /// <summary>
        /// Answer counts handed to TestPlayerMessageBox. SaveUserDataForQuestion refreshes them
        /// before each summary is shown.
        /// </summary>
        TestPlayerModel objTestPlayerModel = null;
        /// <summary>
        /// Results window from ShowTestResults. timer_Tick hides it and shows it again when content
        /// is blanked for a failed screen check.
        /// </summary>
        TestResults objTestResults = null;
        /// <summary>
        /// Deserialized test paper. Its Question list is the single in-memory record of user
        /// answers and statuses, and it is what SaveTest persists.
        /// </summary>
        Test objTest = null;
        /// <summary>
        /// Question currently bound on screen, or null while the area is cleared.
        /// SaveUserDataForQuestion writes into it, so it must match CurrentQuestionIndex.
        /// </summary>
        Question objCurrentQuestion = null;
        TESTS_TABLE tt = null;
        /// <summary>
        /// Stays -1 until ParseXML finds at least one question. After that it equals the size of
        /// the Question list.
        /// </summary>
        int TotalQuestionCount = -1;
        string TestPaperFile = "";
        string ActualTestPaperFile = "";
        string TestPaperDirectory = "";
        bool QuestionLevelTiming = false;
        /// <summary>
        /// Whole-test duration in minutes. CountDownTimer multiplies it by 60 to get seconds.
        /// </summary>
        int TestPaper_Duration = 0;
        /// <summary>
        /// Set by ParseXML from ExpiryDate. CountDownTimer refuses to start when it is true and
        /// closes the window instead.
        /// </summary>
        bool IsTestExpired = false;
        bool TestPaper_CanBePaused = false;
        /// <summary>
        /// Starts true, so Window_Closing cancels any close until a save completes or review
        /// begins. Every path that closes the window sets it to false first.
        /// </summary>
        bool IsTestRunning = true;
        /// <summary>
        /// Next value the countdown tick will display. After a pause, SaveTest stores its total
        /// seconds as the remaining time.
        /// </summary>
        TimeSpan _time;
        bool TestPaper_Calculator = false;
        /// <summary>
        /// Zero-based position in the Question list, matching the button_ names. A value of -1
        /// means no question is bound after the final submit.
        /// </summary>
        int CurrentQuestionIndex = -1;

        /// <summary>
        /// Type code of the bound question. SaveUserDataForQuestion uses it to decide whether to
        /// read radio buttons ("1" or "3"), check boxes ("2") or the text box ("4").
        /// </summary>
        string QuestionType = "-1";
        /// <summary>
        /// Per-question limit in seconds, taken from the bound question's Duration, or 0 when
        /// Duration is null. It is used only when QuestionLevelTiming is set.
        /// </summary>
        int QuestionLevelTimingDuration = 0;
        /// <summary>
        /// True only when both paths given to the constructor exist on disk. When false,
        /// Window_Loaded shows an error and closes.
        /// </summary>
        public bool validTestPaper = false;

        /// <summary>
        /// Seconds left on a paused attempt, read from the database. resumeTimeRequired makes the
        /// next CountDownTimer call use it once.
        /// </summary>
        int resumeTime = 0;
        bool resumeTimeRequired = false;

        /// <summary>
        /// Read-only review mode. It is set from outside before the window loads, or by the Review
        /// button on the results window, and it changes colouring, controls and timing throughout.
        /// </summary>
        public bool IsReviewOn = false;

        /// <summary>
        /// True while BindQuestionDetails fills controls from code. The Checked, Unchecked and
        /// TextChanged handlers test it so that programmatic changes do not save answers.
        /// </summary>
        bool IsQuestionBinding = false;

        /// <summary>
        /// Refreshes the multi-monitor and large-monitor flags, first after 5 seconds and then
        /// every 10 seconds. timer_Tick acts on those flags.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timerForScreenDetector = null;

        /// <summary>
        /// True while content is blanked for a failed screen check. It stops timer_Tick from
        /// re-entering, and it stops ShowPopUp and ShowTestResults from showing windows.
        /// </summary>
        bool screenRecorderWarningDisplayed = false;
        ProgressBar popup = null;
        bool isPopUpActive = false;
        /// <summary>
        /// Static flags written by timerForScreenDetector_Tick and read by timer_Tick.
        /// Window_Closing resets them, so a new window starts without a stale violation.
        /// </summary>
        private static bool IsMultiMonitorsFound = false;
        private static bool IsLargeMonitorFound = false;
        /// <summary>
        /// Limits loaded asynchronously by the constructor: screen count from App2.config and size
        /// in inches from database metadata. They stay 0 until that queued action runs.
        /// </summary>
        private static int iMaxAllowedScreens = 0;
        private static int iMaxScreenSize = 0;
        /// <summary>
        /// Window size captured at the first SizeChanged event. Review mode applies it before
        /// switching to a resizable maximized window.
        /// </summary>
        double fWidth = 0, fHeight = 0;
        public bool IsDynamicTestPaper = false;

        /// <summary>
        /// Win32 source of this window. OnSourceInitialized adds HwndHook to it and OnClosed
        /// removes it.
        /// </summary>
        private HwndSource _source = null;

        public TestPlayer(string decryptedXmlFile, string ActualfilePath)
        {
            // Loads the XAML tree first, because ParseXML fills tbTestPaperTitle and wpNavButtons,
            // which exist only after this call.
            InitializeComponent();

            // Both the XML to parse and the file it came from must exist. Window_Loaded tests the
            // flag and refuses to run the test otherwise.
            if (System.IO.File.Exists(decryptedXmlFile) && System.IO.File.Exists(ActualfilePath))
                validTestPaper = true;

            // Merges the skin dictionary before any control is built, so the style lookups in
            // BindQuestionDetails can find AndroidRadioButtonStyle and AndroidCheckBoxStyle.
            ApplySkin();

            converter = new System.Windows.Media.BrushConverter();
            brush = (Brush)converter.ConvertFromString("#FFDDDDDD");

            objTestPlayerModel = new TestPlayerModel();

            TestPaperFile = decryptedXmlFile;
            ActualTestPaperFile = ActualfilePath;

            // Images in a non-dynamic paper are resolved against the folder of the actual file.
            // GetDirectoryName can return null for a root path, which is replaced with an empty
            // string.
            TestPaperDirectory = System.IO.Path.GetDirectoryName(ActualfilePath);
            if (TestPaperDirectory == null) TestPaperDirectory = "";

            // Parsing happens in the constructor, so the question buttons and the timing settings
            // are ready before Window_Loaded restores saved state.
            ParseXML(decryptedXmlFile);

            try
            {
                // BeginInvoke queues the limit lookups instead of running them now, so they run
                // after the constructor returns. Any exception inside them is raised on the
                // dispatcher, not caught here.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {

                    iMaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                    iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                }));


            }
            catch (Exception ex)
            {

            }
        }

        private void NavButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Free jumping between questions is allowed only without per-question timing, or
                // in review. With per-question timing, the countdown alone moves the user forward.
                if (!QuestionLevelTiming || IsReviewOn)
                {
                    Button b = (Button)sender;
                    // The button's Tag holds the zero-based list index set in ParseXML, not the
                    // displayed question number.
                    NavigateToQuestion(Convert.ToInt32(b.Tag));
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnClearResponse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each loop sits in its own try because the foreach cast throws when the panel
                // holds the other control type. For check-box questions the radio loop fails and
                // the check-box loop runs, and the reverse for radio questions.
                if (spAnsOptions.Children.Count > 0)
                {
                    try
                    {
                        foreach (RadioButton rb in spAnsOptions.Children)
                            rb.IsChecked = false;
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                    try
                    {
                        foreach (CheckBox cb in spAnsOptions.Children)
                            cb.IsChecked = false;
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                }
                try
                {
                    // Clears the free-text answer in every case. The change fires TextChanged,
                    // which saves the now-empty answer when binding is not in progress.
                    txtUserAnswer.Text = "";
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnMarkForReview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (objCurrentQuestion != null)
                {
                    // Finds the navigation button for the current index by its generated name, so
                    // that its colour can follow the new status.
                    Button selectedQuestionButton = VisualHelper.FindChildByName<Button>(this, "button_" + CurrentQuestionIndex + "");
                    // The label text serves as the toggle state. BindQuestionDetails sets UNMARK
                    // when the question is already marked, and ResetQuestionArea restores MARK.
                    if ((String)lblMarkForReview.Content == "UNMARK FOR REVIEW")
                    {
                        lblMarkForReview.Content = "MARK FOR REVIEW";
                        // Unmarking paints the neutral grey brush and sets the status to
                        // UnAnswered, even when an answer is selected. The status becomes Answered
                        // again on the next save of a non-empty answer.
                        selectedQuestionButton.Background = brush;
                        objCurrentQuestion.QuestionAttemptStatus = Utils.StQuestionStatus.UnAnswered;
                    }
                    else
                    {
                        lblMarkForReview.Content = "UNMARK FOR REVIEW";
                        selectedQuestionButton.Background = System.Windows.Media.Brushes.Orange;
                        // SaveUserDataForQuestion keeps MarkedForReview when it saves an answer,
                        // so a marked question stays orange until it is explicitly unmarked.
                        objCurrentQuestion.QuestionAttemptStatus = Utils.StQuestionStatus.MarkedForReview;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnSaveAndNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // There is no upper bound check here. BindQuestionDetails disables this button on
                // the last question, and the arrow key handler tests IsEnabled before calling it.
                NavigateToQuestion(CurrentQuestionIndex + 1);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnSaveAndPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Moving before the first question is ignored. NavigateToQuestion saves the
                // current answer before moving.
                if (CurrentQuestionIndex > 0)
                    NavigateToQuestion(CurrentQuestionIndex - 1);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnFinishTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the Yes/No confirmation. Saving and scoring happen only if the user
                // confirms.
                ShowTestSummary("finish");
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnPauseAndExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Offered only when the paper allows pausing, because ResetQuestionArea disables
                // this button otherwise.
                ShowTestSummary("pause");
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnCalculator_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("calc.exe");
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Hot keys and the keyboard hook are released while the window is minimized, so
                // PrintScreen works normally for other windows. They are restored when the window
                // comes back.
                if (WindowState == WindowState.Minimized)
                {
                    UnregisterHotKey();
                }
                else
                {
                    // Reinstalls the hook only when a hook delegate exists and the handle was
                    // cleared by UnHookKeyboard. This avoids installing a second hook on top of a
                    // live one.
                    if (kbh_HookProc != null && kbh_Handle == IntPtr.Zero) HookKeyboard();
                    RegisterHotKey();
                }

                // Records the first non-zero layout size once. Later calls, including
                // ShowTestResults calling this method with null arguments, reuse it.
                if (fWidth == 0 || fHeight == 0)
                {
                    fWidth = this.ActualWidth;
                    fHeight = this.ActualHeight;
                }

                if (IsReviewOn)
                {

                    // Review restores the recorded size and gives the window a title bar and
                    // resizing. A test in progress stays borderless, maximized and fixed.
                    this.Width = fWidth;
                    this.Height = fHeight;

                    // For making it a normal application wiith windows title bar.
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                    this.WindowState = WindowState.Maximized;
                    this.ResizeMode = ResizeMode.CanResize;
                }
                else
                {
                    // Ensure full screen.
                    this.WindowStyle = WindowStyle.None;
                    this.WindowState = WindowState.Maximized;

                    // Ensure no resize, move.
                    this.ResizeMode = ResizeMode.NoResize;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Arrow keys act only when the matching button is enabled, so they obey the same
                // first, last and per-question-timing limits as the buttons.
                if (e.Key == Key.Left && btnSaveAndPrevious.IsEnabled)
                    btnSaveAndPrevious_Click(null, null);
                else if (e.Key == Key.Right && btnSaveAndNext.IsEnabled)
                    btnSaveAndNext_Click(null, null);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A close during a running test is cancelled with a warning. Only paths that first
                // set IsTestRunning to false can close the window.
                if (IsTestRunning)
                {
                    System.Windows.MessageBox.Show("Window cannot be closed while test in progress,\nPlease pause/finish the test to close.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    e.Cancel = true;
                    return;
                }

                try
                {
                    IsMultiMonitorsFound = false;
                    IsLargeMonitorFound = false;
                }
                catch { }

                try
                {
                    // Deletes the file passed to the constructor as decryptedXmlFile. The actual
                    // paper file is left in place.
                    File.Delete(TestPaperFile);
                }
                catch { }

                try
                {
                    _timer = null;
                }
                catch { }
                try
                {
                    objTestResults = null;
                }
                catch { }

                try
                {
                    // Each teardown step has its own empty catch, so a null timer or a failed
                    // delete does not stop the remaining steps.
                    timerForScreenDetector.Stop();
                }
                catch { }

                try
                {
                    timerForScreenDetector = null;
                }
                catch { }

                try
                {
                    // Stops the shared static check timer. Without this, timer_Tick would keep
                    // firing against this closed window.
                    timer.Stop();
                }
                catch { }

                try
                {
                    timer = null;
                }
                catch { }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Drops references after the window is closed. Nothing here reads these fields
                // again.
                _timer = null;
                converter = null;
                brush = null;
                objTPMB = null;
                objTest = null;
                objCurrentQuestion = null;

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // To prevent screenshot using print screen button.
                Utils.PreventScreenCapture(new WindowInteropHelper(this).Handle, true);

                // PreventScreenCapture is called with the window handle just before this check.
                // After that, the order matters: the area is reset, saved answers and the resume
                // position are restored, and the question at CurrentQuestionIndex is bound before
                // the countdown reads resumeTimeRequired.
                if (validTestPaper)
                {
                    ResetQuestionArea();

                    RestorePreviousTestState();

                    BindQuestionDetails();

                    // In review there is no running test, so the close guard is lifted, pause,
                    // finish and calculator are disabled, and the timer label is hidden.
                    if (IsReviewOn)
                    {
                        IsTestRunning = false;

                        btnPauseAndExit.IsEnabled = false;
                        imgPauseAndExit.Source = new BitmapImage(new Uri(@".\Images\nopause.png", UriKind.Relative));
                        btnFinishTest.IsEnabled = false;
                        imgFinishTest.Source = new BitmapImage(new Uri(@".\Images\nofinish.png", UriKind.Relative));

                        lblTimer.Visibility = System.Windows.Visibility.Hidden;

                        btnCalculator.IsEnabled = false;
                        imgCalculator.Source = new BitmapImage(new Uri(@".\Resources\Pictures\nocalculator.png", UriKind.Relative));
                    }

                    // The calculator button is shown only when the paper enables it. Hidden keeps
                    // its layout space.
                    if (TestPaper_Calculator)
                        btnCalculator.Visibility = System.Windows.Visibility.Visible;
                    else
                        btnCalculator.Visibility = System.Windows.Visibility.Hidden;

                    // Starts the countdown after binding, so QuestionLevelTimingDuration already
                    // holds the first question's limit. In review it returns immediately.
                    CountDownTimer();

                    timerForScreenDetector = new DispatcherTimer();
                    // The first monitor check runs 5 seconds after load.
                    // timerForScreenDetector_Tick then lengthens the interval to 10 seconds.
                    timerForScreenDetector.Interval = TimeSpan.FromSeconds(5);
                    timerForScreenDetector.Tick += timerForScreenDetector_Tick;
                    timerForScreenDetector.Start();

                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += timer_Tick;
                    timer.Start();
                }
                else
                {
                    // IsTestRunning is cleared before Close, otherwise Window_Closing would cancel
                    // the close.
                    MessageBox.Show("Test Paper is not valid.");
                    IsTestRunning = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void RestorePreviousTestState()
        {
            try
            {
                // Defaults to the first question when no paused attempt is found.
                CurrentQuestionIndex = 0;
                TESTS_TABLE ttObj = null;
                TESTS_SCORES_TABLE ttsObj = null;
                List<QUESTIONS_TABLE> lstQuestions = null;

                ttObj = DB_Helper.getInstance().getTEST(objTest.Tests.TestPaper.Id);
                if (ttObj != null)
                {
                    // Status 1 is the paused state written by SaveTest. Saved answers are loaded
                    // for a paused attempt and for any review, but the resume position and time
                    // are taken only for a paused attempt.
                    if (ttObj.Status == 1 || IsReviewOn)
                    {
                        lstQuestions = DB_Helper.getInstance().getQUESTIONS(objTest.Tests.TestPaper.Id);
                        if (lstQuestions != null)
                        {
                            foreach (Question quest in objTest.Tests.TestPaper.Questions.Question)
                            {
                                try
                                {
                                    // Matches the database row to the XML question by question
                                    // number, then copies the answer ids, the display value and
                                    // the stored status.
                                    foreach (QUESTIONS_TABLE item in lstQuestions)
                                    {
                                        if (Convert.ToInt32(quest.QuestionNumber) == item.QuestionNumber)
                                        {
                                            quest.UserAnswer = item.UserAnswer;
                                            quest.UserAnswerValue = item.UserAnswerValue;
                                            quest.QuestionAttemptStatus = (Utils.StQuestionStatus)item.Status;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utils.LogFile(ex.Message, ex.ToString(), "");
                                }

                                try
                                {
                                    // Recolours the button whose name holds this question's list
                                    // index, so restored answers show their status before the
                                    // first bind.
                                    Button selectedQuestionButton = VisualHelper.FindChildByName<Button>(this, "button_" + objTest.Tests.TestPaper.Questions.Question.FindIndex(c => c.QuestionNumber == quest.QuestionNumber) + "");
                                    selectedQuestionButton.Background = GetColor(quest.QuestionAttemptStatus);
                                }
                                catch (Exception ex)
                                {
                                    Utils.LogFile(ex.Message, ex.ToString(), "");
                                }
                            }
                        }

                        if (ttObj.Status == 1)
                        {
                            // PausedState stores a question number, not an index, so it is mapped
                            // back to a list position. When no question has that number, FindIndex
                            // returns -1.
                            CurrentQuestionIndex = objTest.Tests.TestPaper.Questions.Question.FindIndex(c => Convert.ToInt32(c.QuestionNumber) == ttObj.PausedState);
                            // Remaining seconds saved at pause time. resumeTimeRequired makes the
                            // next CountDownTimer call start from this value instead of the full
                            // duration.
                            resumeTime = ttObj.RemainingTime;
                            resumeTimeRequired = true;
                        }
                    }
                }

                // Only Answered counts as attempted. Marked and visited-but-empty questions are
                // excluded from the counter.
                int attempted = objTest.Tests.TestPaper.Questions.Question.Where((item) => item.QuestionAttemptStatus == Utils.StQuestionStatus.Answered).Count();

                tbQuestionsAttempted.Text = "Attempted : " + attempted + "/" + TotalQuestionCount;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void CountDownTimer()
        {
            try
            {
                // Review has no timing, and an expired paper shows a warning and closes instead of
                // starting.
                if (IsReviewOn)
                    return;
                if (!IsTestExpired)
                {
                    // Stops the previous countdown before building a new one. With per-question
                    // timing this runs on every navigation.
                    if (_timer != null)
                        _timer.Stop();

                    int timeToAct = 0;

                    // Priority order: a resumed pause time is used once, then the per-question
                    // seconds, then the test duration in minutes times 60.
                    if (resumeTimeRequired)
                    {
                        timeToAct = resumeTime;
                        resumeTimeRequired = false;
                    }
                    else if (QuestionLevelTiming)
                        timeToAct = QuestionLevelTimingDuration;
                    else
                        timeToAct = TestPaper_Duration * 60;

                    _time = TimeSpan.FromSeconds(timeToAct);
                    // Shows the full time at once. The first tick then displays one second less,
                    // so the display does not hold the start value for two seconds.
                    lblTimer.Text = _time.Hours.ToString("00") + ":" + _time.Minutes.ToString("00") + ":" + _time.Seconds.ToString("00");

                    _time = TimeSpan.FromSeconds(timeToAct - 1);
                    // Ticks once a second on the application dispatcher. Trace with timeToAct 3:
                    // the ticks show 00:00:02, 00:00:01 and 00:00:00 while _time falls to -1, and
                    // the fourth tick sees -1 and triggers expiry. So expiry fires about
                    // timeToAct+1 seconds after start.
                    _timer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, delegate
                    {
                        if (_time == TimeSpan.FromSeconds(-1))
                            lblTimer.Text = "00:00:00";
                        else
                            lblTimer.Text = _time.Hours.ToString("00") + ":" + _time.Minutes.ToString("00") + ":" + _time.Seconds.ToString("00");
                        if (_time == TimeSpan.FromSeconds(-1))
                        {
                            // With per-question timing, expiry moves to the next question, which
                            // restarts the countdown through NavigateToQuestion. On the last
                            // question it saves, clears the area and submits.
                            if (QuestionLevelTiming)
                            {
                                _timer.Stop();

                                if (CurrentQuestionIndex < TotalQuestionCount - 1)
                                {
                                    NavigateToQuestion(CurrentQuestionIndex + 1);
                                }
                                else if (CurrentQuestionIndex == TotalQuestionCount - 1)
                                {
                                    // Index -1 matches no question, so NavigateToQuestion saves
                                    // the current answer and leaves the area cleared with
                                    // objCurrentQuestion null before the submit.
                                    NavigateToQuestion(-1);
                                    ShowTestSummary("submit");
                                }
                            }
                            else
                            {
                                // Whole-test expiry stops the countdown, saves the bound answer
                                // through navigation to -1, and submits without a confirmation.
                                if (_time == TimeSpan.FromSeconds(-1))
                                {
                                    _timer.Stop();
                                    NavigateToQuestion(-1);
                                    ShowTestSummary("submit");
                                }
                            }
                        }
                        else
                            _time = _time.Add(TimeSpan.FromSeconds(-1));
                    }, Application.Current.Dispatcher);

                    // Starts the countdown. Each tick then reads and decrements the shared _time
                    // field.
                    _timer.Start();
                }
                else
                {
                    MessageBox.Show("Test is Expired.", "Warning", MessageBoxButton.OK, MessageBoxImage.Information);
                    IsTestRunning = false;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle first exists here, so the message hook, the keyboard hook and the
            // hot keys can only be set up from this point.
            base.OnSourceInitialized(e);
            try
            {
                WindowInteropHelper wih = new WindowInteropHelper(this);
                _source = HwndSource.FromHwnd(wih.Handle);
                _source.AddHook(HwndHook);

                // The delegate is stored in a field, so the garbage collector keeps it alive while
                // the native hook holds a pointer to it.
                kbh_HookProc = LowLevelKeyboardProc;
                // WH_KEYBOARD_LL with thread id 0 installs a global low-level hook.
                // LowLevelKeyboardProc then sees every key press and swallows PrintScreen.
                kbh_Handle = KeyboardHook.SetWindowsHookEx(
            KeyboardHook.WH_KEYBOARD_LL,
            kbh_HookProc,
            Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
            0);

                //Register global Hot Key
                RegisterHotKey();
            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Removes the message hook and releases the hot keys. UnregisterHotKey also
                // removes the keyboard hook through UnHookKeyboard.
                _source.RemoveHook(HwndHook);
                _source = null;
                UnregisterHotKey();
            }
            catch (Exception ex)
            {
            }
            base.OnClosed(e);
        }

        public void ApplySkin()
        {
            // The skin name is fixed, so this always loads the same relative XAML resource
            // dictionary.
            string rd = @".\Resources\Skins\" + "BlackSkin" + ".xaml";
            Uri resourceLocator = new Uri(rd, UriKind.Relative);
            ResourceDictionary resourceDictionary = Application.LoadComponent(resourceLocator) as ResourceDictionary;
            var dictionaryList = this.Resources.MergedDictionaries;
            // Clears any merged dictionaries first, so only this skin stays merged into the
            // window's resources.
            if (dictionaryList.Count > 0) dictionaryList.Clear();
            dictionaryList.Add(resourceDictionary);
        }

        private void ParseXML(string path)
        {
            try
            {
                // Shows a warning for a missing file but does not return. The deserializer below
                // then throws, and the catch logs it.
                if (!File.Exists(path))
                {
                    MessageBox.Show("Test Paper missing..", "Warning");
                    this.Close();
                }
                // The root element must be named Test, and it maps onto the Test class graph read
                // through objTest.Tests.TestPaper.
                XmlSerializer deserializer = new XmlSerializer(typeof(Test), new XmlRootAttribute("Test"));
                using (XmlReader reader = new XmlTextReader(path))
                {
                    objTest = (Test)deserializer.Deserialize(reader);
                }

                // With no questions, TotalQuestionCount stays -1, and no timing, expiry or buttons
                // are set up.
                if (objTest.Tests.TestPaper.Questions.Question.Count > 0)
                {
                    TotalQuestionCount = objTest.Tests.TestPaper.Questions.Question.Count;
                    // These settings are converted from the XML's string values. A value that is
                    // not "True", "False" or a number throws, which aborts parsing through the
                    // catch.
                    QuestionLevelTiming = Convert.ToBoolean(objTest.Tests.TestPaper.QuestionLevelTiming);
                    TestPaper_Duration = Convert.ToInt32(objTest.Tests.TestPaper.Duration);
                    TestPaper_CanBePaused = Convert.ToBoolean(objTest.Tests.TestPaper.CanBePaused);
                    TestPaper_Calculator = Convert.ToBoolean(objTest.Tests.TestPaper.Calculator);

                    if (objTest.Tests.TestPaper.ExpiryDate != "")
                    {
                        // The expiry date must be in month/day/year form without leading zeros
                        // required. It parses to midnight, so a paper whose expiry date is today
                        // counts as expired from the start of today.
                        var temp_Date = DateTime.ParseExact(objTest.Tests.TestPaper.ExpiryDate, "M/d/yyyy", CultureInfo.InvariantCulture);
                        if (temp_Date < DateTime.Now)
                            IsTestExpired = true;
                    }

                    tbTestPaperTitle.Text = objTest.Tests.TestPaper.Title;

                    Button btn = null;
                    foreach (Question question in objTest.Tests.TestPaper.Questions.Question)
                    {
                        btn = new Button();
                        btn.Content = question.QuestionNumber;
                        // Tag and Name use the list index, which the navigation code relies on.
                        // Content shows the question number from the XML, which may differ.
                        btn.Tag = objTest.Tests.TestPaper.Questions.Question.IndexOf(question);
                        btn.Name = "button_" + objTest.Tests.TestPaper.Questions.Question.IndexOf(question);
                        btn.UseLayoutRounding = true;
                        // Colours each button from the status read from the XML.
                        // RestorePreviousTestState recolours them after loading saved answers.
                        btn.Background = GetColor(question.QuestionAttemptStatus);
                        btn.Click += NavButton_Click;
                        wpNavButtons.Children.Add(btn);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private Brush GetColor(Utils.StQuestionStatus questionAttemptStatus)
        {
            // Review shows only right or wrong by status: green for Answered, red for everything
            // else, including marked questions.
            if (IsReviewOn)
            {
                if (questionAttemptStatus == Utils.StQuestionStatus.Answered)
                    return System.Windows.Media.Brushes.Green;
                else return System.Windows.Media.Brushes.Red;
            }
            else
            {
                // During the test: red for visited but empty, green for answered, orange for
                // marked, and grey for any other status, such as never visited.
                if (questionAttemptStatus == Utils.StQuestionStatus.UnAnswered)
                    return System.Windows.Media.Brushes.Red;
                else if (questionAttemptStatus == Utils.StQuestionStatus.Answered)
                    return System.Windows.Media.Brushes.Green;
                else if (questionAttemptStatus == Utils.StQuestionStatus.MarkedForReview)
                    return System.Windows.Media.Brushes.Orange;
                else return brush;
            } 
        }


        private void ResetSideBarArea()
        {
            try
            {
                // Hides navigation and timer after a save. The Review button on the results window
                // makes the navigation visible again.
                wpNavButtons.Visibility = System.Windows.Visibility.Hidden;
                lblTimer.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void ResetQuestionArea()
        {
            try
            {
                // Clearing the bound question here means any save before the next bind does
                // nothing to a question.
                objCurrentQuestion = null;

                // Re-enables the navigation buttons first. BindQuestionDetails then disables them
                // again for the first or last question or for per-question timing.
                btnSaveAndPrevious.IsEnabled = true;
                btnSaveAndNext.IsEnabled = true;
                btnMarkForReview.IsEnabled = true;

                if (!TestPaper_CanBePaused)
                {
                    btnPauseAndExit.IsEnabled = false;
                    imgPauseAndExit.Source = new BitmapImage(new Uri(@".\Images\nopause.png", UriKind.Relative));
                }

                tbQuestionNumber.Text = "";
                tbMaxMarks.Text = "";
                spAnsOptions.Visibility = System.Windows.Visibility.Hidden;
                txtUserAnswer.Visibility = System.Windows.Visibility.Hidden;
                tb_Question.Visibility = System.Windows.Visibility.Hidden;
                img_Question_Image.Visibility = System.Windows.Visibility.Hidden;
                // Removes the option controls of the previous question. BindQuestionDetails
                // recreates them from scratch on every bind.
                spAnsOptions.Children.Clear();
                txtUserAnswer.Text = "";
                lblMarkForReview.Content = "MARK FOR REVIEW";

                AnswerExpander.Visibility = System.Windows.Visibility.Hidden;
                tbAnswerExplanantion.Visibility = System.Windows.Visibility.Hidden;
                imgAnswerExplanantion.Visibility = System.Windows.Visibility.Hidden;
                expCorrectAnswer.Visibility = System.Windows.Visibility.Hidden;
                tbCorrectAnswer.Visibility = System.Windows.Visibility.Hidden;

                // The explanation and correct-answer areas are shown only in review. During the
                // test they stay hidden, so answers cannot be seen.
                if (IsReviewOn)
                {
                    AnswerExpander.Visibility = System.Windows.Visibility.Visible;
                    tbAnswerExplanantion.Visibility = System.Windows.Visibility.Visible;
                    imgAnswerExplanantion.Visibility = System.Windows.Visibility.Visible;
                    expCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                    tbCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void BindQuestionDetails()
        {
            try
            {
                // Removes the highlight from every button, then adds a drop shadow to the button
                // of the current index.
                foreach (Button btn in wpNavButtons.Children)
                    btn.Effect = null;

                Button selectedButton = VisualHelper.FindChildByName<Button>(this, "button_" + CurrentQuestionIndex + "");

                var myDropShadowEffect = new DropShadowEffect();
                myDropShadowEffect.BlurRadius = 5;
                myDropShadowEffect.ShadowDepth = 3;
                selectedButton.Effect = myDropShadowEffect;

                // Suppresses saving while the controls below are set from code. The finally block
                // clears the flag even when binding throws.
                IsQuestionBinding = true;

                // Previous is disabled on the first question and always with per-question timing,
                // because timed questions only move forward.
                if (CurrentQuestionIndex <= 0 || QuestionLevelTiming)
                    btnSaveAndPrevious.IsEnabled = false;

                if (CurrentQuestionIndex >= TotalQuestionCount - 1)
                    btnSaveAndNext.IsEnabled = false;

                if (QuestionLevelTiming)
                    btnMarkForReview.IsEnabled = false;

                // Review overrides the test rules: both directions are allowed except at the ends,
                // and marking and clearing are disabled.
                if (IsReviewOn)
                {
                    btnSaveAndPrevious.IsEnabled = true;
                    btnSaveAndNext.IsEnabled = true;

                    btnMarkForReview.IsEnabled = false;
                    btnClearResponse.IsEnabled = false;

                    if (CurrentQuestionIndex <= 0)
                        btnSaveAndPrevious.IsEnabled = false;

                    if (CurrentQuestionIndex >= TotalQuestionCount - 1)
                        btnSaveAndNext.IsEnabled = false;
                }

                try
                {
                    // An index outside the list, such as -1 after the final submit, throws here.
                    // The catch leaves no question bound.
                    objCurrentQuestion = objTest.Tests.TestPaper.Questions.Question[CurrentQuestionIndex];
                }
                catch (Exception ex)
                {
                    objCurrentQuestion = null;
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                }

                if (objCurrentQuestion != null)
                {
                    if (objCurrentQuestion.QuestionAttemptStatus == Utils.StQuestionStatus.MarkedForReview)
                        lblMarkForReview.Content = "UNMARK FOR REVIEW";

                    // Opening a never-visited question turns it into UnAnswered. Visited but empty
                    // questions then show red instead of grey.
                    if (objCurrentQuestion.QuestionAttemptStatus == Utils.StQuestionStatus.UnAttempted)
                        objCurrentQuestion.QuestionAttemptStatus = Utils.StQuestionStatus.UnAnswered;

                    QuestionType = objCurrentQuestion.QuestionType;
                    tbQuestionNumber.Text = objCurrentQuestion.QuestionNumber;
                    tbMaxMarks.Text = "Marks : " + objCurrentQuestion.MaxMarks;

                    // A question without Duration gets a 0 second limit, so with per-question
                    // timing its countdown expires on the second tick.
                    if (objCurrentQuestion.Duration == null)
                        QuestionLevelTimingDuration = 0;
                    else
                        QuestionLevelTimingDuration = Convert.ToInt32(objCurrentQuestion.Duration);

                    if (objCurrentQuestion.IsImageQuestion.ToLower() == "true")
                    {
                        img_Question_Image.Visibility = System.Windows.Visibility.Visible;

                        // A dynamic paper stores absolute image paths. Otherwise the path is
                        // relative to the folder of the actual paper file.
                        var questImagePath = IsDynamicTestPaper ? objCurrentQuestion.QuestionImage : System.IO.Path.Combine(TestPaperDirectory, objCurrentQuestion.QuestionImage);

                        if (File.Exists(questImagePath))
                        {
                            var questionImage = new BitmapImage(new Uri(questImagePath, UriKind.Absolute));
                            img_Question_Image.Source = questionImage;
                            // Sizes the image control to the bitmap's pixel size, so the image is
                            // not scaled.
                            img_Question_Image.Width = questionImage.PixelWidth;
                            img_Question_Image.Height = questionImage.PixelHeight;
                        }
                        else
                        {
                            // A missing image file is replaced by a placeholder picture instead of
                            // leaving the area blank.
                            var questionImage = new BitmapImage(new Uri(@".\Images\unknown_file.png", UriKind.Relative));
                            img_Question_Image.Source = questionImage;
                            img_Question_Image.Width = questionImage.PixelWidth;
                            img_Question_Image.Height = questionImage.PixelHeight;
                        }
                    }
                    else
                    {
                        tb_Question.Visibility = System.Windows.Visibility.Visible;
                        tb_Question.Text = objCurrentQuestion._Question.Trim();
                    }

                    // Type "4" uses the free-text box. The previous answer is restored and each
                    // edit is saved immediately when not binding.
                    if (objCurrentQuestion.QuestionType == "4")
                    {
                        txtUserAnswer.Text = objCurrentQuestion.UserAnswer;
                        txtUserAnswer.Visibility = System.Windows.Visibility.Visible;
                        txtUserAnswer.TextChanged += (a, b) =>
                        {
                            if (!IsQuestionBinding)
                                SaveUserDataForQuestion();
                        };

                        if (IsReviewOn)
                            txtUserAnswer.IsEnabled = false;
                    }
                    else
                    {
                        if (objCurrentQuestion.Options.Option.Count > 0)
                        {
                            spAnsOptions.Visibility = System.Windows.Visibility.Visible;
                            RadioButton rb = null;
                            CheckBox cb = null;
                            StackPanel subSpAnsOptions = null;
                            Image thumbImage = null;
                            TextBlock downText = null;
                            Image imgOption = null;
                            string imgPath = "";

                            String[] selectedAnswers = new string[0];

                            // UserAnswer holds comma-separated option ids. For example, "2,4"
                            // pre-checks the options with ids 2 and 4.
                            if (objCurrentQuestion.UserAnswer != null)
                                selectedAnswers = objCurrentQuestion.UserAnswer.Split(',');

                            foreach (Option option in objCurrentQuestion.Options.Option)
                            {
                                // Types "1" and "3" become radio buttons in one group named
                                // Options, so choosing one clears the others.
                                if (objCurrentQuestion.QuestionType == "1" || objCurrentQuestion.QuestionType == "3")
                                {
                                    rb = new RadioButton();
                                    rb.Style = this.Resources["AndroidRadioButtonStyle"] as Style;
                                    rb.Margin = new Thickness(6);
                                    rb.GroupName = "Options";
                                    rb.HorizontalAlignment = HorizontalAlignment.Left;
                                    rb.HorizontalContentAlignment = HorizontalAlignment.Left;
                                    rb.VerticalAlignment = VerticalAlignment.Center;
                                    rb.VerticalContentAlignment = VerticalAlignment.Center;
                                    rb.Padding = new Thickness(4, 2, 0, 0);
                                    // The option id goes into Tag. SaveUserDataForQuestion reads
                                    // it back to build the comma-separated answer.
                                    rb.Tag = option.Id;
                                    rb.Name = "option_" + option.Id;

                                    rb.FontSize = 18;
                                    if (option.IsOptionImage.ToLower() == "true")
                                    {
                                        imgOption = new Image();
                                        imgOption.Stretch = System.Windows.Media.Stretch.None;

                                        imgPath = IsDynamicTestPaper ? option.OptionImagePath : System.IO.Path.Combine(TestPaperDirectory, option.OptionImagePath);

                                        if (File.Exists(imgPath))
                                            imgOption.Source = new BitmapImage(new Uri(imgPath, UriKind.Absolute));
                                        else
                                            imgOption.Source = new BitmapImage(new Uri(@".\Images\unknown_file.png", UriKind.Relative));

                                        rb.Content = imgOption;
                                    }
                                    else
                                        rb.Content = option.Value;

                                    if (selectedAnswers.Count() > 0)
                                    {
                                        foreach (String id in selectedAnswers)
                                        {
                                            if (option.Id == id)
                                                rb.IsChecked = true;
                                        }
                                    }

                                    // Both Checked and Unchecked save the answer, so moving
                                    // between radio buttons saves at once. The IsQuestionBinding
                                    // flag blocks saves while IsChecked is set from code.
                                    rb.Checked += (a, b) =>
                                    {
                                        if (!IsQuestionBinding)
                                            SaveUserDataForQuestion();
                                    };
                                    rb.Unchecked += (a, b) =>
                                    {
                                        if (!IsQuestionBinding)
                                            SaveUserDataForQuestion();
                                    };

                                    if (!IsReviewOn)
                                    {
                                        spAnsOptions.Children.Add(rb);
                                    }
                                    else
                                    {
                                        // In review each option is disabled and wrapped in a
                                        // horizontal panel, with a marker in front of it.
                                        rb.Margin = new Thickness(6, 0, 0, 0);

                                        subSpAnsOptions = new StackPanel();
                                        subSpAnsOptions.Margin = new Thickness(6);
                                        thumbImage = new Image();
                                        downText = new TextBlock();

                                        rb.IsEnabled = false;

                                        // A chosen option gets thumbs-down unless its id is in the
                                        // comma-separated correct answer, in which case it becomes
                                        // thumbs-up.
                                        if (rb.IsChecked == true)
                                        {
                                            thumbImage.Stretch = System.Windows.Media.Stretch.None;
                                            thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_down.png", UriKind.Relative));

                                            String[] correctAns = objCurrentQuestion.Answer.Split(',');

                                            if (correctAns.Count() > 0)
                                            {
                                                foreach (String id in correctAns)
                                                {
                                                    if (rb.Tag.ToString() == id)
                                                    {
                                                        thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_up.png", UriKind.Relative));
                                                        break;
                                                    }
                                                }
                                            }

                                            subSpAnsOptions.Children.Add(thumbImage);
                                        }
                                        else
                                        {
                                            thumbImage.Stretch = System.Windows.Media.Stretch.None;

                                            // An option the user did not choose still gets
                                            // thumbs-up when it is correct. Otherwise an empty
                                            // 18-wide text block keeps the option aligned with the
                                            // marked rows.
                                            Boolean status = false;

                                            String[] correctAns = objCurrentQuestion.Answer.Split(',');

                                            if (correctAns.Count() > 0)
                                            {
                                                foreach (String id in correctAns)
                                                {
                                                    if (rb.Tag.ToString() == id)
                                                    {
                                                        thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_up.png", UriKind.Relative));
                                                        status = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (status == true)
                                            {
                                                subSpAnsOptions.Children.Add(thumbImage);
                                            }
                                            else
                                            {
                                                downText = new TextBlock();
                                                downText.Text = "";
                                                downText.Width = 18;
                                                subSpAnsOptions.Children.Add(downText);
                                            }
                                        }

                                        subSpAnsOptions.Children.Add(rb);
                                        subSpAnsOptions.Orientation = System.Windows.Controls.Orientation.Horizontal;
                                        spAnsOptions.Children.Add(subSpAnsOptions);
                                    }
                                }
                                else if (objCurrentQuestion.QuestionType == "2")
                                {
                                    cb = new CheckBox();
                                    cb.Style = this.Resources["AndroidCheckBoxStyle"] as Style;
                                    cb.Margin = new Thickness(6, 0, 0, 0);
                                    cb.HorizontalAlignment = HorizontalAlignment.Left;
                                    cb.HorizontalContentAlignment = HorizontalAlignment.Left;
                                    cb.VerticalAlignment = VerticalAlignment.Center;
                                    cb.VerticalContentAlignment = VerticalAlignment.Center;
                                    cb.Padding = new Thickness(4, 2, 0, 0);
                                    cb.Tag = option.Id;
                                    cb.Name = "option_" + option.Id;
                                    cb.FontSize = 18;
                                    if (option.IsOptionImage.ToLower() == "true")
                                    {
                                        imgOption = new Image();
                                        imgOption.Stretch = System.Windows.Media.Stretch.None;

                                        imgPath = IsDynamicTestPaper ? option.OptionImagePath : System.IO.Path.Combine(TestPaperDirectory, option.OptionImagePath);

                                        if (File.Exists(imgPath))
                                            imgOption.Source = new BitmapImage(new Uri(imgPath, UriKind.Absolute));
                                        else
                                            imgOption.Source = new BitmapImage(new Uri(@".\Images\unknown_file.png", UriKind.Relative));

                                        cb.Content = imgOption;
                                    }
                                    else
                                        cb.Content = option.Value;

                                    if (selectedAnswers.Count() > 0)
                                    {
                                        foreach (String id in selectedAnswers)
                                        {
                                            if (option.Id == id)
                                                cb.IsChecked = true;
                                        }
                                    }

                                    cb.Checked += (a, b) =>
                                    {
                                        if (!IsQuestionBinding)
                                            SaveUserDataForQuestion();
                                    };
                                    cb.Unchecked += (a, b) =>
                                    {
                                        if (!IsQuestionBinding)
                                            SaveUserDataForQuestion();
                                    };

                                    if (!IsReviewOn)
                                    {
                                        spAnsOptions.Children.Add(cb);
                                    }
                                    else
                                    {
                                        // The check box has zero margin inside the wrapper panel,
                                        // which carries a 6-unit margin of its own.
                                        cb.Margin = new Thickness(0);

                                        subSpAnsOptions = new StackPanel();
                                        subSpAnsOptions.Margin = new Thickness(6);
                                        thumbImage = new Image();
                                        downText = new TextBlock();

                                        cb.IsEnabled = false;

                                        if (cb.IsChecked == true)
                                        {
                                            thumbImage.Stretch = System.Windows.Media.Stretch.None;
                                            thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_down.png", UriKind.Relative));

                                            String[] correctAns = objCurrentQuestion.Answer.Split(',');

                                            if (correctAns.Count() > 0)
                                            {
                                                foreach (String id in correctAns)
                                                {
                                                    if (cb.Tag.ToString() == id)
                                                    {
                                                        thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_up.png", UriKind.Relative));
                                                        break;
                                                    }
                                                }
                                            }

                                            subSpAnsOptions.Children.Add(thumbImage);
                                        }
                                        else
                                        {
                                            thumbImage.Stretch = System.Windows.Media.Stretch.None;

                                            Boolean status = false;

                                            String[] correctAns = objCurrentQuestion.Answer.Split(',');

                                            if (correctAns.Count() > 0)
                                            {
                                                foreach (String id in correctAns)
                                                {
                                                    if (cb.Tag.ToString() == id)
                                                    {
                                                        thumbImage.Source = new BitmapImage(new Uri(@"./Resources/Pictures/ic_action_thumb_up.png", UriKind.Relative));
                                                        status = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (status == true)
                                            {
                                                subSpAnsOptions.Children.Add(thumbImage);
                                            }
                                            else
                                            {
                                                downText = new TextBlock();
                                                downText.Text = "";
                                                downText.Width = 18;
                                                subSpAnsOptions.Children.Add(downText);
                                            }
                                        }

                                        subSpAnsOptions.Children.Add(cb);
                                        subSpAnsOptions.Orientation = System.Windows.Controls.Orientation.Horizontal;
                                        spAnsOptions.Children.Add(subSpAnsOptions);
                                    }
                                }
                            }
                        }
                    }

                    // Review shows the raw correct answer string and either the explanation image
                    // or the explanation text, depending on the question's flag.
                    if (IsReviewOn)
                    {
                        tbCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                        tbCorrectAnswer.Text = objCurrentQuestion.Answer;

                        if (Convert.ToBoolean(objCurrentQuestion.Is_answer_explanantion_has_image))
                        {
                            tbAnswerExplanantion.Visibility = System.Windows.Visibility.Hidden;
                            imgAnswerExplanantion.Visibility = System.Windows.Visibility.Visible;

                            // The explanation image path is always combined with the paper folder,
                            // even for a dynamic paper.
                            var imagePath = System.IO.Path.Combine(TestPaperDirectory, objCurrentQuestion.Answer_explanation_image_path);

                            if (File.Exists(imagePath))
                            {
                                var explanationImage = new BitmapImage(new Uri(imagePath, UriKind.Absolute));
                                imgAnswerExplanantion.Source = explanationImage;
                                imgAnswerExplanantion.Width = explanationImage.PixelWidth;
                                imgAnswerExplanantion.Height = explanationImage.PixelHeight;
                            }
                            else
                            {
                                imgAnswerExplanantion.Source = null;
                            }
                        }
                        else
                        {
                            imgAnswerExplanantion.Visibility = System.Windows.Visibility.Hidden;
                            tbAnswerExplanantion.Visibility = System.Windows.Visibility.Visible;
                            tbAnswerExplanantion.Text = objCurrentQuestion.Answer_explanation;
                        }

                        // The number turns green only when the saved answer string equals the
                        // correct one exactly. For example, "2,4" against "2,4" matches, but "4,2"
                        // would not.
                        if (objCurrentQuestion.QuestionAttemptStatus == Utils.StQuestionStatus.Answered)
                        {
                            if (objCurrentQuestion.UserAnswer == objCurrentQuestion.Answer)
                                tbQuestionNumber.Foreground = System.Windows.Media.Brushes.Green;
                            else tbQuestionNumber.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else tbQuestionNumber.Foreground = brush;

                        // The correct-answer expander is shown only for free-text questions.
                        // Option questions show their markers instead.
                        if (objCurrentQuestion.QuestionType == "4")
                            expCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                        else
                            expCorrectAnswer.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                // Always clears the flag, so later user edits save even when binding failed
                // partway through.
                IsQuestionBinding = false;
            }
        }

        private void NavigateToQuestion(int questionIndex)
        {
            try
            {
                // Saving comes first, while objCurrentQuestion still points at the old question.
                // ResetQuestionArea then clears it and BindQuestionDetails loads the new one.
                // Review never saves.
                if (!IsReviewOn)
                    SaveUserDataForQuestion();
                ResetQuestionArea();
                CurrentQuestionIndex = questionIndex;
                BindQuestionDetails();
                // With per-question timing each move restarts the countdown, using the limit the
                // bind just loaded. Index -1 (submit) and review skip this.
                if (QuestionLevelTiming && questionIndex != -1 && !IsReviewOn)
                {
                    lblTimer.Text = "00:00:00";
                    CountDownTimer();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void SaveUserDataForQuestion()
        {
            String selectedAnswer = "";
            String selectedOption = "";
            try
            {
                // When no question is bound, nothing is saved but the summary counts below are
                // still refreshed.
                if (objCurrentQuestion != null)
                {
                    if (QuestionType == "1" || QuestionType == "3")
                    {
                        // Collects the checked options in panel order. For example, checked ids 2
                        // and 4 with texts "Paris" and "Rome" give "2,4" and "Paris_$_Rome".
                        foreach (RadioButton rb in spAnsOptions.Children)
                        {
                            if (rb.IsChecked == true)
                            {
                                if (selectedAnswer == "")
                                    selectedAnswer += rb.Tag;
                                else
                                    selectedAnswer = selectedAnswer + "," + rb.Tag;

                                if (selectedOption == "")
                                    selectedOption += rb.Content;
                                else
                                    selectedOption = selectedOption + "_$_" + rb.Content;
                            }
                        }
                    }
                    else if (QuestionType == "2")
                    {
                        foreach (CheckBox cb in spAnsOptions.Children)
                        {
                            if (cb.IsChecked == true)
                            {
                                if (selectedAnswer == "")
                                    selectedAnswer += cb.Tag;
                                else
                                    selectedAnswer = selectedAnswer + "," + cb.Tag;

                                if (selectedOption == "")
                                    selectedOption += cb.Content;
                                else
                                    selectedOption = selectedOption + "_$_" + cb.Content;
                            }
                        }
                    }
                    else if (QuestionType == "4")
                    {
                        // For free text the typed string serves as both the answer and the display
                        // value.
                        selectedAnswer = txtUserAnswer.Text;
                        selectedOption = txtUserAnswer.Text;
                    }

                    if (selectedAnswer != "")
                    {
                        objCurrentQuestion.UserAnswer = selectedAnswer;

                        objCurrentQuestion.UserAnswerValue = selectedOption;

                        // A non-empty answer sets Answered and an empty one sets UnAnswered.
                        // MarkedForReview is kept either way, so it is only left through the mark
                        // button.
                        if (objCurrentQuestion.QuestionAttemptStatus != Utils.StQuestionStatus.MarkedForReview)
                            objCurrentQuestion.QuestionAttemptStatus = Utils.StQuestionStatus.Answered;
                    }
                    else
                    {
                        objCurrentQuestion.UserAnswer = "";

                        objCurrentQuestion.UserAnswerValue = "";

                        if (objCurrentQuestion.QuestionAttemptStatus != Utils.StQuestionStatus.MarkedForReview)
                            objCurrentQuestion.QuestionAttemptStatus = Utils.StQuestionStatus.UnAnswered;
                    }

                    Button selectedQuestionButton = VisualHelper.FindChildByName<Button>(this, "button_" + CurrentQuestionIndex + "");
                    // Repaints the navigation button from the new status. This runs while
                    // CurrentQuestionIndex still refers to the question just saved.
                    selectedQuestionButton.Background = GetColor(objCurrentQuestion.QuestionAttemptStatus);
                }

                objTestPlayerModel.TotalQuestionCount = TotalQuestionCount;

                // Recounts every status across all questions. The four counts feed the summary
                // dialog, and Answered also feeds the on-screen attempted counter.
                int attempted = objTest.Tests.TestPaper.Questions.Question.Where((item) => item.QuestionAttemptStatus == Utils.StQuestionStatus.Answered).Count();
                objTestPlayerModel.NoOfQuestionsAnswered = attempted;
                objTestPlayerModel.NoOfQuestionsUnAnswered = objTest.Tests.TestPaper.Questions.Question.Where((item) => item.QuestionAttemptStatus == Utils.StQuestionStatus.UnAnswered).Count();
                objTestPlayerModel.NoOfQuestionsReviewed = objTest.Tests.TestPaper.Questions.Question.Where((item) => item.QuestionAttemptStatus == Utils.StQuestionStatus.MarkedForReview).Count();
                objTestPlayerModel.NoOfQuestionsUnAttempted = objTest.Tests.TestPaper.Questions.Question.Where((item) => item.QuestionAttemptStatus == Utils.StQuestionStatus.UnAttempted).Count();

                tbQuestionsAttempted.Text = "Attempted : " + attempted + "/" + TotalQuestionCount;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void ShowTestSummary(String action)
        {
            try
            {
                // Saves the on-screen answer first, so the dialog counts and the later SaveTest
                // include it.
                SaveUserDataForQuestion();

                // Reuses an existing dialog if one is still open, otherwise creates one from the
                // model refreshed just above.
                if (objTPMB == null)
                    objTPMB = new TestPlayerMessageBox(objTestPlayerModel);

                objTPMB.btnYes.Visibility = System.Windows.Visibility.Hidden;
                objTPMB.btnNo.Visibility = System.Windows.Visibility.Hidden;
                objTPMB.btnOk.Visibility = System.Windows.Visibility.Hidden;

                // Pause and finish ask for confirmation with Yes and No. Submit, used on time-out,
                // saves straight away without asking.
                if (action == "pause")
                {
                    objTPMB.txtTitle.Text = "Are you sure to pause the test ?";
                    objTPMB.btnYes.Visibility = System.Windows.Visibility.Visible;
                    objTPMB.btnNo.Visibility = System.Windows.Visibility.Visible;
                }
                else if (action == "finish")
                {
                    objTPMB.txtTitle.Text = "Are you sure to finish the test ?";
                    objTPMB.btnYes.Visibility = System.Windows.Visibility.Visible;
                    objTPMB.btnNo.Visibility = System.Windows.Visibility.Visible;
                }
                else if (action == "submit")
                {
                    // Submit stops the countdown, drops the dialog and saves on a background
                    // thread. The completion handler then clears the area and shows the results.
                    ShowPopUp("Please wait as test is validating...");

                    if (_timer != null)
                        _timer.Stop();

                    if (objTPMB != null)
                    {
                        objTPMB.Close();
                        objTPMB = null;
                    }

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (a, b) =>
                    {
                        // DoWork runs off the UI thread, so disabling the window must be
                        // marshalled through Dispatcher.Invoke before the save begins.
                        this.Dispatcher.Invoke((Action)delegate
                        {
                            this.IsEnabled = false;
                        });
                        SaveTest(action);
                    };
                    // RunWorkerCompleted runs back on the UI thread after SaveTest. That is where
                    // the close guard is lifted and the windows are changed.
                    bw.RunWorkerCompleted += (a, b) =>
                    {
                        IsTestRunning = false;
                        ResetQuestionArea();
                        ResetSideBarArea();
                        ClosePopUp();
                        ShowTestResults();
                        this.IsEnabled = true;
                    };
                    bw.RunWorkerAsync();
                }
                if (objTPMB != null)
                {
                    // No simply closes and drops the dialog, and the test continues with the
                    // countdown still running.
                    objTPMB.btnNo.Click += (a, b) =>
                    {
                        try
                        {
                            objTPMB.Hide();
                            objTPMB.Close();
                            objTPMB = null;
                        }
                        catch { }
                    };
                }
                if (objTPMB != null)
                {
                    objTPMB.btnYes.Click += (a, b) =>
                    {
                        // Yes stops the countdown first, so _time is frozen at the value SaveTest
                        // stores as the remaining time.
                        if (action == "pause" || action == "finish")
                        {
                            if (_timer != null)
                            {
                                _timer.Stop();
                            }

                            if (objTPMB != null)
                            {
                                objTPMB.Close();
                                objTPMB = null;
                            }

                            if (action == "pause")
                                ShowPopUp("Please wait as test data is saving...");
                            else
                                ShowPopUp("Please wait as test is validating...");

                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;
                            bw.DoWork += (c, d) =>
                            {
                                this.Dispatcher.Invoke((Action)delegate
                                {
                                    this.IsEnabled = false;
                                });
                                SaveTest(action);
                            };
                            bw.RunWorkerCompleted += (f, g) =>
                            {
                                IsTestRunning = false;

                                // After saving, a pause closes the player. A finish clears the
                                // question area and opens the results window instead.
                                if (action == "pause")
                                {
                                    ClosePopUp();
                                    this.Close();
                                }
                                else if (action == "finish")
                                {
                                    ResetQuestionArea();
                                    ResetSideBarArea();
                                    ClosePopUp();
                                    ShowTestResults();
                                }

                                this.IsEnabled = true;
                            };
                            bw.RunWorkerAsync();
                        }
                    };
                }
                if (objTPMB != null)
                {
                    objTPMB.Owner = this;
                    // ShowDialog blocks here until Yes or No closes the dialog. The save those
                    // buttons start runs after that.
                    objTPMB.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void ClosePopUp()
        {
            try
            {
                try
                {
                    // Closes the progress window only if one is open. The finally block drops the
                    // reference either way, so the next ShowPopUp creates a fresh one.
                    if (isPopUpActive)
                    {
                        isPopUpActive = false;
                        popup.Close();
                    }
                }
                catch (Exception ex)
                {
                    popup = null;
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                }
            }
            finally
            {
                popup = null;
            }
        }

        private void ShowPopUp(String message)
        {
            try
            {
                // Only one progress window exists at a time. While content is blanked, the window
                // is created and flagged but not shown; timer_Tick shows it again after recovery.
                if (!isPopUpActive)
                {
                    popup = new ProgressBar();
                    popup.pbText.Content = message;
                    popup.Owner = this;
                    isPopUpActive = true;

                    if (!screenRecorderWarningDisplayed)
                        popup.Show();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // While content is blanked, ticks return at once, so the warnings below are not
                // shown again every second.
                if (screenRecorderWarningDisplayed)
                {
                    return;
                }

                // Aero is checked on every tick. The monitor flags come from the slower detector
                // timer. Any one failure blanks the test, hides every dialog, and ends the
                // session.
                if (Utils.checkAeroEnabled() == false || IsMultiMonitorsFound == true || IsLargeMonitorFound == true)
                {
                    timerForScreenDetector.Stop();

                    grdBlank.Visibility = Visibility.Visible;
                    grdContent.Visibility = Visibility.Hidden;
                    screenRecorderWarningDisplayed = true;
                    if (objTPMB != null)
                        objTPMB.Hide();
                    if (objTestResults != null)
                        objTestResults.Hide();
                    // Hides the progress window when one is active, so no content stays visible
                    // during the warning.
                    if(isPopUpActive)
                        popup.Hide();

                    if (Utils.checkAeroEnabled() == false)
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'",
                                                                                  "Windows Aero theme disabled!", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                    if (IsMultiMonitorsFound == true)
                    {
                        System.Windows.MessageBox.Show("You are running app in multiple monitor(s)\nMaximum " + iMaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\nPlayer exiting now.",
                                                                 "multiple monitor(s) detected", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }

                    if (IsLargeMonitorFound == true)
                    {
                        System.Windows.MessageBox.Show("You are running app in large monitor(s)\nMaximum " + iMaxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\nPlayer exiting now.",
                                                                 "Large monitor(s) detected", MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }

                    // A running test is paused and saved before closing. A finished or review
                    // session just closes.
                    if (IsTestRunning)
                    {
                        //Pause

                        ClosePopUp();

                        // The flag is cleared briefly so that ShowPopUp really shows the pausing
                        // message, then set again so the next ticks keep returning early.
                        screenRecorderWarningDisplayed = false;
                        ShowPopUp("Please wait as test is pausing ...");
                        screenRecorderWarningDisplayed = true;

                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += (a, b) =>
                        {
                            this.Dispatcher.Invoke((Action)delegate
                            {
                                // Reads the on-screen controls, so this must run on the UI thread.
                                // SaveTest then writes to the database off that thread.
                                SaveUserDataForQuestion();
                            });
                            SaveTest("pause");
                        };
                        bw.RunWorkerCompleted += (a, b) =>
                        {
                            IsTestRunning = false;
                            if (_timer != null)
                                _timer.Stop();

                            ClosePopUp();
                            screenRecorderWarningDisplayed = false;
                            this.Close();
                        };
                        bw.RunWorkerAsync();
                    }
                    else
                    {
                        // Drops the results window reference before closing, outside a running
                        // test.
                        if (objTestResults != null)
                            objTestResults = null;

                        ClosePopUp();
                        screenRecorderWarningDisplayed = false;

                        this.Close();
                    }
                }
                else
                {
                    // The dictionary keys are the names of the running recorder applications. Any
                    // recorder found triggers the prompt below.
                    var recorders = CheckvideoForCapturingApps.checkVideoRecorders();
                    if (recorders.Count > 0)
                    {
                        string videoCapturingApps = string.Join(",\n", recorders.Select(x => x.Key));

                        // Stops the one-second check timer while the user decides, so the prompt
                        // is not shown again every second.
                        timer.Stop();

                        grdBlank.Visibility = Visibility.Visible;
                        grdContent.Visibility = Visibility.Hidden;
                        screenRecorderWarningDisplayed = true;
                        if (objTPMB != null)
                            objTPMB.Hide();
                        if (objTestResults != null)
                            objTestResults.Hide();
                        if (isPopUpActive)
                            popup.Hide();

                        // The Windows Forms message box is used here for its Yes/No result.
                        System.Windows.Forms.DialogResult closeAnswer = System.Windows.Forms.MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + videoCapturingApps + "\nThis needs to be closed while running SHIELD. Do you want to close it ?",
                                                                  "Active Video Recorder", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Exclamation);
                        if (closeAnswer == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Returns the names of processes it could not stop. Any failure leads
                            // to a pause and close, as when the user answers No.
                            List<string> failedprocesses = CheckvideoForCapturingApps.KillVideoRecordersProcess(recorders);
                            if (failedprocesses.Count > 0)
                            {
                                string result_failedprocesses = string.Join(",\n", failedprocesses.Select((string x) => x));
                                MessageBox.Show("SHIELD can't close following video capturing applications\n" + result_failedprocesses + "\nThis needs to be closed while running SHIELD.\nPlease close manually, SHIELD player is exiting.", "Video Recorders not closed");

                                if (IsTestRunning)
                                {
                                    //Pause

                                    ClosePopUp();

                                    screenRecorderWarningDisplayed = false;
                                    ShowPopUp("Please wait as test is pausing ...");
                                    screenRecorderWarningDisplayed = true;

                                    BackgroundWorker bw = new BackgroundWorker();
                                    bw.WorkerReportsProgress = true;
                                    bw.DoWork += (a, b) =>
                                    {
                                        this.Dispatcher.Invoke((Action)delegate
                                        {
                                            SaveUserDataForQuestion();
                                        });
                                        SaveTest("pause");
                                    };
                                    bw.RunWorkerCompleted += (a, b) =>
                                    {
                                        IsTestRunning = false;
                                        if (_timer != null)
                                            _timer.Stop();

                                        ClosePopUp();
                                        screenRecorderWarningDisplayed = false;
                                        this.Close();
                                    };
                                    bw.RunWorkerAsync();
                                }
                                else
                                {
                                    if (objTestResults != null)
                                        objTestResults = null;

                                    ClosePopUp();
                                    screenRecorderWarningDisplayed = false;

                                    this.Close();
                                }
                            }
                            else
                            {
                                // Once every recorder is stopped, checking restarts and content
                                // and the hidden dialogs come back.
                                timer.Start();

                                grdBlank.Visibility = Visibility.Hidden;
                                grdContent.Visibility = Visibility.Visible;
                                screenRecorderWarningDisplayed = false;
                                if (objTPMB != null)
                                    objTPMB.ShowDialog();
                                if (objTestResults != null)
                                    objTestResults.ShowDialog();
                                if (isPopUpActive)
                                    popup.Show();
                            }
                        }
                        else
                        {
                            // Answering No to closing the recorders ends the session the same way
                            // as a failed stop.
                            if (IsTestRunning)
                            {
                                //Pause

                                ClosePopUp();

                                screenRecorderWarningDisplayed = false;
                                ShowPopUp("Please wait as test is pausing ...");
                                screenRecorderWarningDisplayed = true;

                                BackgroundWorker bw = new BackgroundWorker();
                                bw.WorkerReportsProgress = true;
                                bw.DoWork += (a, b) =>
                                {
                                    this.Dispatcher.Invoke((Action)delegate
                                    {
                                        SaveUserDataForQuestion();
                                    });
                                    SaveTest("pause");
                                };
                                bw.RunWorkerCompleted += (a, b) =>
                                {
                                    IsTestRunning = false;
                                    if (_timer != null)
                                        _timer.Stop();

                                    ClosePopUp();
                                    screenRecorderWarningDisplayed = false;
                                    this.Close();
                                };
                                bw.RunWorkerAsync();
                            }
                            else
                            {
                                if (objTestResults != null)
                                    objTestResults = null;

                                ClosePopUp();
                                screenRecorderWarningDisplayed = false;

                                this.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in these checks logs the error and closes the window. Window_Closing
                // still cancels the close while the test is running.
                try
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                    this.Close();
                }
                catch { }
            }
        }

        void timerForScreenDetector_Tick(object sender, EventArgs e)
        {
            try
            {
                // Only the first tick comes after 5 seconds. From then on the monitor checks run
                // every 10 seconds.
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(10);

                IsMultiMonitorsFound = false;
                // Too many monitors sets the flag and returns early, so the large-monitor flag
                // keeps its previous value on that tick.
                if (ScreenDetector.GetDesktopMonitorsCount() > iMaxAllowedScreens)
                {
                    IsMultiMonitorsFound = true;
                    return;
                }

                IsLargeMonitorFound = false;
                var sizes = ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (var size in sizes)
                {
                    // Converts each monitor's physical millimetre size to inches. One monitor
                    // above the limit is enough to set the flag.
                    if (ScreenDetector.GetMonitorSizeInMMToInches(size) > iMaxScreenSize)
                    {
                        IsLargeMonitorFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void SaveTest(String action)
        {
            try
            {
                bool testSaved = false;
                bool scoreSaved = false;
                bool questionsSaved = false;
                int attemptedCount = 0;
                List<HIERARCHY_TABLE> lhts;

                // Dynamic papers skip the test, score and question tables, but still save the
                // topic marks and set the result flags below.
                if (!IsDynamicTestPaper)
                {
                    // Updates the existing test row or inserts a new one. The row stores whether
                    // the attempt is paused (status 1) or finished (status 3).
                    TESTS_TABLE t = DB_Helper.getInstance().getTEST(objTest.Tests.TestPaper.Id);
                    if (t == null)
                    {
                        t = new TESTS_TABLE();
                        t.ID = Convert.ToInt32(objTest.Tests.TestPaper.Id);
                        t.Name = Convert.ToString(objTest.Tests.TestPaper.Title);
                        t.Path = ActualTestPaperFile;
                        t.TotalMarks = Convert.ToInt32(Math.Round(Convert.ToDecimal(objTest.Tests.TestPaper.TotalMarks)));
                        if (action == "pause")
                        {
                            // A pause stores the bound question's number and the frozen countdown
                            // seconds. RestorePreviousTestState uses both to resume.
                            t.PausedState = Convert.ToInt32(objCurrentQuestion.QuestionNumber);
                            t.RemainingTime = Convert.ToInt32(_time.TotalSeconds);
                            t.Status = 1;
                            // A first save that is a pause records zero attempts. A first save
                            // that finishes records one.
                            t.AttemptedCount = 0;
                        }
                        else if (action == "finish" || action == "submit")
                        {
                            t.PausedState = -1;
                            t.RemainingTime = 0;
                            t.Status = 3;
                            t.AttemptedCount = 1;
                        }
                        // Only non-empty answers are scored: an exact match adds MaxMarks and
                        // anything else subtracts NegativeMarks. For example, two correct answers
                        // at 4 marks and one wrong at 1 negative mark give 4+4-1=7.
                        t.Score = (float)objTest.Tests.TestPaper.Questions.Question.Where(item => !string.IsNullOrEmpty(item.UserAnswer)).Sum(item => item.Answer == item.UserAnswer ? Convert.ToDouble(item.MaxMarks) : -Convert.ToDouble(item.NegativeMarks));

                        testSaved = DB_Helper.getInstance().addTestToDB(t);
                    }
                    else
                    {
                        // Captures the attempt count before a finish increments it, so the score
                        // row is found by the previous count.
                        attemptedCount = t.AttemptedCount;

                        t.Name = Convert.ToString(objTest.Tests.TestPaper.Title);
                        t.Path = ActualTestPaperFile;
                        t.TotalMarks = Convert.ToInt32(Math.Round(Convert.ToDecimal(objTest.Tests.TestPaper.TotalMarks)));
                        if (action == "pause")
                        {
                            t.PausedState = Convert.ToInt32(objCurrentQuestion.QuestionNumber);
                            t.RemainingTime = Convert.ToInt32(_time.TotalSeconds);
                            t.Status = 1;
                        }
                        else if (action == "finish" || action == "submit")
                        {
                            t.PausedState = -1;
                            t.RemainingTime = 0;
                            t.Status = 3;
                            t.AttemptedCount++;
                        }

                        t.Score = (float)objTest.Tests.TestPaper.Questions.Question.Where(item => !string.IsNullOrEmpty(item.UserAnswer)).Sum(item => item.Answer == item.UserAnswer ? Convert.ToDouble(item.MaxMarks) : -Convert.ToDouble(item.NegativeMarks));

                        testSaved = DB_Helper.getInstance().UpdateTest(t);
                    }

                    // Finds the score row for this test and attempt count, creating one if none
                    // exists, and copies the computed score into it.
                    TESTS_SCORES_TABLE ts = DB_Helper.getInstance().getTESTSCORES(objTest.Tests.TestPaper.Id, attemptedCount);
                    if (ts == null)
                    {
                        ts = new TESTS_SCORES_TABLE();
                        ts.TestID = Convert.ToInt32(objTest.Tests.TestPaper.Id);
                        ts.StudentLoginID = DB_Helper.getInstance().getStudentLoginID();
                        ts.Score = t.Score;
                        ts.TEST_MODE = 0;
                        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        // The timestamp is stored as milliseconds since the Unix epoch in UTC,
                        // written as a string.
                        ts.TestTakenDateTime = Convert.ToString((long)(DateTime.UtcNow - epoch).TotalMilliseconds);
                        // A finished attempt is marked 0 for upload. A paused attempt is marked
                        // -1.
                        if (t.Status == 3)
                            ts.IsSubmittedToServer = 0;
                        else
                            ts.IsSubmittedToServer = -1;
                        scoreSaved = DB_Helper.getInstance().addTESTSCORESToDB(ts);
                    }
                    else
                    {
                        ts.StudentLoginID = DB_Helper.getInstance().getStudentLoginID();
                        ts.Score = t.Score;
                        ts.TEST_MODE = 0;
                        if (t.Status == 3)
                            ts.IsSubmittedToServer = 0;
                        else
                            ts.IsSubmittedToServer = -1;
                        scoreSaved = DB_Helper.getInstance().UpdateTESTSCORES(ts);
                    }

                    QUESTIONS_TABLE q = null;

                    if (q == null)
                    {
                        // Deletes every saved answer row for the test, then rewrites one row per
                        // question. A question whose number is not an integer is skipped by the
                        // inner catch.
                        DB_Helper.getInstance().deleteTestQUESTIONS(objTest.Tests.TestPaper.Id);
                        List<QUESTIONS_TABLE> lstQues = new List<QUESTIONS_TABLE>();
                        foreach (Question question in objTest.Tests.TestPaper.Questions.Question)
                        {
                            try
                            {
                                q = new QUESTIONS_TABLE();
                                q.Question = question._Question;
                                q.QuestionNumber = Convert.ToInt32(question.QuestionNumber);
                                q.UserAnswer = question.UserAnswer;
                                q.UserAnswerValue = question.UserAnswerValue;
                                q.Status = Convert.ToInt32(question.QuestionAttemptStatus);
                                q.TestID = Convert.ToInt32(objTest.Tests.TestPaper.Id);
                                lstQues.Add(q);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        if (lstQues.Count() > 0)
                            questionsSaved = DB_Helper.getInstance().addQUESTIONSToDB(lstQues);
                    }
                }

                // Looks up the hierarchy row for each question by its id, then keeps one row per
                // ID. When grouping throws, the ungrouped list is kept.
                lhts = new List<HIERARCHY_TABLE>();
                foreach (var question in objTest.Tests.TestPaper.Questions.Question)
                    lhts.Add(DB_Helper.getInstance().getHierarchyForQuestion(question.Id));

                try
                {
                    lhts = lhts.GroupBy(p => p.ID).Select(g => g.FirstOrDefault()).ToList();
                }
                catch (Exception ex) 
                { 
                }

                List<COMPETITION_TABLE> listCOMPETITION_TABLE = new List<COMPETITION_TABLE>();
                List<SUBJECTS_TABLE> listSUBJECTS_TABLE = new List<SUBJECTS_TABLE>();
                List<TOPICS_TABLE> listTOPICS_TABLE = new List<TOPICS_TABLE>();
                List<SUB_TOPICS_TABLE> listSUB_TOPICS_TABLE = new List<SUB_TOPICS_TABLE>();

                foreach (Question question in objTest.Tests.TestPaper.Questions.Question)
                {
                    // Every question other than UnAttempted counts, including visited-but-empty
                    // and marked ones. Each adds its full MaxMarks as attempted marks.
                    if (question.QuestionAttemptStatus != Utils.StQuestionStatus.UnAttempted)
                    {
                        foreach (HIERARCHY_TABLE lht in lhts)
                        {
                            try
                            {
                                if (lht.QuestionID.ToString() == question.Id)
                                {
                                    // Marks gained is MaxMarks for an exact answer match and "0"
                                    // otherwise. Unlike Score, no negative marks are applied here.
                                    listCOMPETITION_TABLE.Add(new COMPETITION_TABLE { ID = lht.CompetitionID, CompanyID = lht.CompanyID, AttemptedMarks = question.MaxMarks, MarksGained = question.Answer == question.UserAnswer ? question.MaxMarks : "0" });
                                    listSUBJECTS_TABLE.Add(new SUBJECTS_TABLE { ID = lht.SubjectID, CompetitionID = lht.CompetitionID, AttemptedMarks = question.MaxMarks, MarksGained = question.Answer == question.UserAnswer ? question.MaxMarks : "0" });
                                    listTOPICS_TABLE.Add(new TOPICS_TABLE { ID = lht.TopicID, SubjectID = lht.SubjectID, CompetitionID = lht.CompetitionID, AttemptedMarks = question.MaxMarks, MarksGained = question.Answer == question.UserAnswer ? question.MaxMarks : "0" });
                                    listSUB_TOPICS_TABLE.Add(new SUB_TOPICS_TABLE { ID = lht.SubTopicID, TopicID = lht.TopicID, AttemptedMarks = question.MaxMarks, MarksGained = question.Answer == question.UserAnswer ? question.MaxMarks : "0" });
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }

                // Sums attempted and gained marks per competition and company. For example, two
                // 4-mark questions in one competition with one correct give 8 attempted and 4
                // gained.
                var myResult = from s in listCOMPETITION_TABLE
                               group s by new { s.ID, s.CompanyID } into g
                               select new
                               {
                                   g.Key.ID,
                                   g.Key.CompanyID,
                                   AttemptedMarks = g.Sum(s => Convert.ToDouble(s.AttemptedMarks)),
                                   MarksGained = g.Sum(s => Convert.ToDouble(s.MarksGained)),
                               };
                List<COMPETITION_TABLE> lsCOMPETITION_TABLE = new List<COMPETITION_TABLE>();
                foreach (var item in myResult)
                {
                    lsCOMPETITION_TABLE.Add(new COMPETITION_TABLE()
                    {
                        ID = item.ID,
                        CompanyID = item.CompanyID,
                        AttemptedMarks = item.AttemptedMarks.ToString(),
                        MarksGained = item.MarksGained.ToString()
                    });
                }
                if (lsCOMPETITION_TABLE.Count() > 0)
                    DB_Helper.getInstance().SaveCompetitionMarks(lsCOMPETITION_TABLE);

                // Subject totals are grouped by subject and competition, so the same subject under
                // two competitions stays separate.
                var myResult1 = from s in listSUBJECTS_TABLE
                                group s by new { s.ID, s.CompetitionID } into g
                                select new
                                {
                                    g.Key.ID,
                                    g.Key.CompetitionID,
                                    AttemptedMarks = g.Sum(s => Convert.ToDouble(s.AttemptedMarks)),
                                    MarksGained = g.Sum(s => Convert.ToDouble(s.MarksGained)),
                                };
                List<SUBJECTS_TABLE> lsSUBJECTS_TABLE = new List<SUBJECTS_TABLE>();
                foreach (var item in myResult1)
                {
                    lsSUBJECTS_TABLE.Add(new SUBJECTS_TABLE()
                    {
                        ID = item.ID,
                        CompetitionID = item.CompetitionID,
                        AttemptedMarks = item.AttemptedMarks.ToString(),
                        MarksGained = item.MarksGained.ToString()
                    });
                }
                if (lsSUBJECTS_TABLE.Count() > 0)
                    DB_Helper.getInstance().SaveSubjectMarks(lsSUBJECTS_TABLE);

                // Topic totals are grouped by topic, competition and subject.
                var myResult2 = from s in listTOPICS_TABLE
                                group s by new { s.ID, s.CompetitionID, s.SubjectID } into g
                                select new
                                {
                                    g.Key.ID,
                                    g.Key.CompetitionID,
                                    g.Key.SubjectID,
                                    AttemptedMarks = g.Sum(s => Convert.ToDouble(s.AttemptedMarks)),
                                    MarksGained = g.Sum(s => Convert.ToDouble(s.MarksGained)),
                                };
                List<TOPICS_TABLE> lsTOPICS_TABLE = new List<TOPICS_TABLE>();
                foreach (var item in myResult2)
                {
                    lsTOPICS_TABLE.Add(new TOPICS_TABLE()
                    {
                        ID = item.ID,
                        CompetitionID = item.CompetitionID,
                        SubjectID = item.SubjectID,
                        AttemptedMarks = item.AttemptedMarks.ToString(),
                        MarksGained = item.MarksGained.ToString()
                    });
                }
                if (lsTOPICS_TABLE.Count() > 0)
                    DB_Helper.getInstance().SaveTopicMarks(lsTOPICS_TABLE);

                // Sub-topic totals are grouped by sub-topic and topic.
                var myResult3 = from s in listSUB_TOPICS_TABLE
                                group s by new { s.ID, s.TopicID } into g
                                select new
                                {
                                    g.Key.ID,
                                    g.Key.TopicID,
                                    AttemptedMarks = g.Sum(s => Convert.ToDouble(s.AttemptedMarks)),
                                    MarksGained = g.Sum(s => Convert.ToDouble(s.MarksGained)),
                                };
                List<SUB_TOPICS_TABLE> lsSUB_TOPICS_TABLE = new List<SUB_TOPICS_TABLE>();
                foreach (var item in myResult3)
                {
                    lsSUB_TOPICS_TABLE.Add(new SUB_TOPICS_TABLE()
                    {
                        ID = item.ID,
                        TopicID = item.TopicID,
                        AttemptedMarks = item.AttemptedMarks.ToString(),
                        MarksGained = item.MarksGained.ToString()
                    });
                }
                if (lsSUB_TOPICS_TABLE.Count() > 0)
                    DB_Helper.getInstance().SaveSubtopicMarks(lsSUB_TOPICS_TABLE);

                if (!IsDynamicTestPaper)
                {
                    // Queues an upload and download, and raises the application-wide flags that
                    // tell other screens to refresh their rank, score and recommendation data.
                    fnSyncData();

                    //From Application Resources FLags
                    Application.Current.Resources["App_Flag_Rank"] = true;

                    Application.Current.Resources["App_Flag_Score"] = true;

                    Application.Current.Resources["App_Flag_Recommendations"] = true;
                }
                else
                {
                    Application.Current.Resources["App_Flag_Score"] = true;
                    Application.Current.Resources["App_Flag_Recommendations"] = true;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void ShowTestResults()
        {
            try
            {
                // Counts questions whose answer string exactly equals the correct one. Scoring
                // uses the same formula as SaveTest, so the two agree.
                int correctCount = objTest.Tests.TestPaper.Questions.Question.Where(item => item.Answer == item.UserAnswer).Count();
                float totalMarks = (float)Convert.ToDouble(objTest.Tests.TestPaper.TotalMarks);
                float scored = (float)objTest.Tests.TestPaper.Questions.Question.Where(item => !string.IsNullOrEmpty(item.UserAnswer)).Sum(item => item.Answer == item.UserAnswer ? Convert.ToDouble(item.MaxMarks) : -Convert.ToDouble(item.NegativeMarks));

                objTestResults = new TestResults(TotalQuestionCount, correctCount, totalMarks, scored);
                // Exit closes the results and then the player. IsTestRunning is already false
                // after the save, so the close guard lets it through.
                objTestResults.btnExit.Click += (a, b) =>
                {
                    objTestResults.Close();

                    this.Close();
                };
                // Review switches this same window into read-only mode from the first question. It
                // disables test controls, drops the countdown, applies the review layout through
                // Window_SizeChanged, and recolours and rebinds the questions.
                objTestResults.btnReview.Click += (a, b) =>
                {
                    IsReviewOn = true;

                    CurrentQuestionIndex = 0;

                    btnPauseAndExit.IsEnabled = false;
                    imgPauseAndExit.Source = new BitmapImage(new Uri(@".\Images\nopause.png", UriKind.Relative));
                    btnFinishTest.IsEnabled = false;
                    imgFinishTest.Source = new BitmapImage(new Uri(@".\Images\nofinish.png", UriKind.Relative));

                    btnCalculator.IsEnabled = false;
                    imgCalculator.Source = new BitmapImage(new Uri(@".\Resources\Pictures\nocalculator.png", UriKind.Relative));

                    wpNavButtons.Visibility = Visibility.Visible;

                    AnswerExpander.Visibility = Visibility.Visible;
                    expCorrectAnswer.Visibility = Visibility.Visible;

                    if (_timer != null)
                    {
                        _timer.Stop();
                        _timer = null;
                    }

                    Window_SizeChanged(null, null);

                    UpdateNavigationButtonColors();
                    BindQuestionDetails();

                    objTestResults.Close();
                };

                objTestResults.Owner = this;
                // Results are not shown while content is blanked. The recovery path in timer_Tick
                // shows objTestResults once the checks pass.
                if (!screenRecorderWarningDisplayed)
                    objTestResults.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void fnSyncData()
        {
            try
            {
                // BeginInvoke returns at once, so SaveTest does not wait for the sync. The upload
                // and download run later on the UI dispatcher, in that order.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SHIELD.Helpers.SyncData sync = new SHIELD.Helpers.SyncData();
                    sync.fnUploadData(true);
                    sync.fnDownloadData(true);
                }));
            }
            catch (Exception ex)
            {

            }
        }

        #region[Hot Keys]

        /// <summary>
        /// Win32 hot-key API from user32. A registered combination sends WM_HOTKEY to this window
        /// instead of performing its normal system action.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool RegisterHotKey(
          [System.Runtime.InteropServices.In] IntPtr hWnd,
          [System.Runtime.InteropServices.In] int id,
          [System.Runtime.InteropServices.In] uint fsModifiers,
          [System.Runtime.InteropServices.In] uint vk);
        /// <summary>
        /// Releases a hot key registered for this window under the same id.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool UnregisterHotKey(
              [System.Runtime.InteropServices.In] IntPtr hWnd,
              [System.Runtime.InteropServices.In] int id);

        private void RegisterHotKey()
        {
            try
            {
                // Modifier flags as defined for the Win32 RegisterHotKey call. MOD_NOREPEAT is
                // used alone for one of the registrations.
                const uint MOD_NONE = 0, MOD_ALT = 1, MOD_CONTROL = 2, MOD_SHIFT = 4, MOD_WIN = 8, MOD_NOREPEAT = 0x4000;
                var helper = new WindowInteropHelper(this);
                //PrintScreen is 44       
                RegisterHotKey(helper.Handle, 0, MOD_NONE, 44);
                // Ids 0 to 5 cover PrintScreen with no modifier, with Alt, Ctrl, no-repeat, Shift
                // and the Windows key. UnregisterHotKey releases the same six ids.
                RegisterHotKey(helper.Handle, 1, MOD_ALT, 44);
                RegisterHotKey(helper.Handle, 2, MOD_CONTROL, 44);
                RegisterHotKey(helper.Handle, 3, MOD_NOREPEAT, 44);
                RegisterHotKey(helper.Handle, 4, MOD_SHIFT, 44);
                RegisterHotKey(helper.Handle, 5, MOD_WIN, 44);

            }
            catch (Exception ex)
            {
            }
        }

        private void UnregisterHotKey()
        {
            try
            {
                // Removes the keyboard hook first, then releases the six hot keys. Minimizing and
                // closing both rely on this pairing.
                UnHookKeyboard();
                var helper = new WindowInteropHelper(this);
                UnregisterHotKey(helper.Handle, 0);
                UnregisterHotKey(helper.Handle, 1);
                UnregisterHotKey(helper.Handle, 2);
                UnregisterHotKey(helper.Handle, 3);
                UnregisterHotKey(helper.Handle, 4);
                UnregisterHotKey(helper.Handle, 5);
            }
            catch (Exception ex)
            {
            }
        }

        // Low level keyboard hook that swallows the PrintScreen key across the application.
        int LowLevelKeyboardProc(int nCode, int wParam, IntPtr lParam)
        {
            // Called by Windows for every key event while the hook is installed. The PrintScreen
            // key is 44, as in RegisterHotKey.
            try
            {
                // A negative code means the hook must not handle the message. It is passed on at
                // once and the method returns 0.
                if (nCode < 0)
                {
                    KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
                    return 0;
                }

                // Only key-down events are inspected. The raw lParam is marshalled into the hook
                // structure to read its virtual-key code.
                if (wParam == KeyboardHook.KEY_DOWN)
                {
                    KeyboardHook.KBDLLHOOKSTRUCT objKeyInfo = (KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KeyboardHook.KBDLLHOOKSTRUCT));

                    if (objKeyInfo.vkCode == 44)
                    {
                        // Returning a non-zero value stops the key from reaching any other hook or
                        // window, so PrintScreen is swallowed.
                        return -1;
                    }

                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            // Every other key, and any event that raised an exception, is passed on to the next
            // hook.
            return KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
        }

        public void HookKeyboard()
        {
            try
            {
                // Reinstalls the same global hook as OnSourceInitialized. Window_SizeChanged calls
                // it when the window is restored after the hook was removed.
                kbh_HookProc = LowLevelKeyboardProc;
                kbh_Handle = KeyboardHook.SetWindowsHookEx(
                KeyboardHook.WH_KEYBOARD_LL,
                kbh_HookProc,
                Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]),
                0);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        public void UnHookKeyboard()
        {
            try
            {
                // Only a live handle is unhooked. Resetting it to zero lets Window_SizeChanged
                // detect that the hook must be installed again.
                if (kbh_Handle != IntPtr.Zero)
                {
                    KeyboardHook.UnhookWindowsHookEx(kbh_Handle);
                    kbh_Handle = IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #endregion


        private void UpdateNavigationButtonColors()
        {
            try
            {
                // Recolours every navigation button from its question's status. In review GetColor
                // gives green or red, so this runs when review begins.
                foreach (Question quest in objTest.Tests.TestPaper.Questions.Question)
                {
                    try
                    {
                        Button selectedQuestionButton = VisualHelper.FindChildByName<Button>(this, "button_" + objTest.Tests.TestPaper.Questions.Question.FindIndex(c => c.QuestionNumber == quest.QuestionNumber));
                        selectedQuestionButton.Background = GetColor(quest.QuestionAttemptStatus);
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region[Window Hook]

        /// <summary>
        /// Handle of the installed low-level keyboard hook, or IntPtr.Zero when none is installed.
        /// </summary>
        IntPtr kbh_Handle = IntPtr.Zero;
        /// <summary>
        /// Holds the hook delegate for as long as the hook is installed, so it cannot be collected
        /// while native code calls it.
        /// </summary>
        KeyboardHook.HookProc kbh_HookProc = null;

        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam,
                    ref bool handled)
        {
            // Every WM_HOTKEY is marked handled, so the registered PrintScreen combinations do
            // nothing. All other messages pass through unchanged.
            switch (msg)
            {
                case 786: //WM_HOTKEY
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        #endregion
    }
}
