/*
 * Builds a randomized practice test from cascading question-bank filters and hands it to the test
 * player. The company, competition, subject, topic and subtopic combo boxes form a chain. Each
 * selection reloads the next level from DB_Helper and resets the deeper levels to a single "-NA-"
 * entry with ID -1, which the code treats as "any". Added filters collect in FiltersList and are
 * shown in icFilters. Creating a test runs environment checks first. A BackgroundWorker then
 * queries questions per filter, splits the requested count by easy/medium/hard percentages and
 * serializes a Test object to a temp XML file. On completion the instructions window opens, and
 * from it TestPlayer is launched on that file.
 */
using Newtonsoft.Json;
using SHIELD.Helpers;
using PELRARA;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using SHIELD.TestPaper;

#pragma warning disable CS0168,CS8629

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for DynamicTestPaper.xaml
    /// </summary>
    public partial class DynamicTestPaper : Window
    {
        /// <summary>
        /// Filters added by the user, in insertion order. btnAdd_Click appends to it,
        /// RemoveFilter_MouseLeftButtonDown deletes by Id, and the create-test worker reads it. A
        /// plain List raises no change notifications, so icFilters is refreshed by setting
        /// ItemsSource to null and then assigning the list again.
        /// </summary>
        List<clsFilters> FiltersList = new List<clsFilters>();
        /// <summary>
        /// Progress window shown while the worker prepares the paper; a new one is created on each
        /// create-test click and closed in RunWorkerCompleted.
        /// </summary>
        PopUp popup;
        /// <summary>
        /// Set to true when the progress popup is shown and back to false when the worker
        /// completes; static, so it is shared across instances.
        /// </summary>
        public static bool isPopUpActive;
        /// <summary>
        /// Cleared while the paper is being prepared and set back to true in RunWorkerCompleted.
        /// </summary>
        private bool enableCloseWindow = true;
        /// <summary>
        /// Set to true right after TestPlayer is shown and back to false when that player window
        /// closes.
        /// </summary>
        public static bool isPlayerOrReaderOpened = false;
        /// <summary>
        /// Path of the generated XML file. It is reset to "" at the start of each create-test run
        /// and assigned only after serialization. RunWorkerCompleted opens the instructions window
        /// only when it is non-empty.
        /// </summary>
        string xmlPath = "";
        private double fWidth = 0;
        private double fHeight = 0;

        /// <summary>
        /// InitializeComponent must run before BindCompanies, because BindCompanies fills
        /// cmbCompany with the "-NA-" placeholder plus the companies and selects index 0. The
        /// Loaded and SizeChanged handlers have empty bodies.
        /// </summary>
        public DynamicTestPaper()
        {
            InitializeComponent();
            Loaded += delegate (object _a, RoutedEventArgs _b)
            {
            };
            SizeChanged += delegate (object _a, SizeChangedEventArgs _b)
            {
            };
            BindCompanies();
        }


        #region Validations
        /// <summary>
        /// Setting e.Handled to true stops the typed text from reaching the box. The text is
        /// blocked when it ends in one or more non-digits, so a keystroke "a" is rejected and "7"
        /// passes.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^0-9]+$");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        /// <summary>
        /// Same digits-only rule as NumberValidationTextBox, applied to the easy/medium/hard
        /// percentage boxes.
        /// </summary>
        private void Composition_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^0-9]+$");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        /// <summary>
        /// Blocks typed text that ends in characters other than ASCII letters or spaces, so "b" and
        /// " " pass and "3" is rejected.
        /// </summary>
        private void TextValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^A-Za-z ]+$");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #endregion
        #region Events
        #region Combobox Selection Changed
        /// <summary>
        /// A new company makes every deeper choice stale. Subjects, topics and subtopics are
        /// therefore reset to the lone placeholder before competitions are reloaded for the new
        /// company. Any exception, for example from ToString on a null SelectedValue, is swallowed
        /// by the catch.
        /// </summary>
        private void cmbCompany_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //SUBJECTS
                cmbSubjects.ItemsSource = null;
                // A list holding only the ID -1 "-NA-" entry, selected at index 0, so
                // SelectedValue reads as -1. btnAdd_Click and the question query treat that value
                // as "not chosen".
                List<SUBJECTS_TABLE> SubjectsList = new List<SUBJECTS_TABLE>();
                SubjectsList.Add(new SUBJECTS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubjects.ItemsSource = SubjectsList;
                cmbSubjects.SelectedIndex = 0;

                //TOPICS
                cmbTopic.ItemsSource = null;
                List<TOPICS_TABLE> TopicsList = new List<TOPICS_TABLE>();
                TopicsList.Add(new TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbTopic.ItemsSource = TopicsList;
                cmbTopic.SelectedIndex = 0;

                //SUBTOPICS
                cmbSubTopic.ItemsSource = null;
                List<SUB_TOPICS_TABLE> SubTopicsList = new List<SUB_TOPICS_TABLE>();
                SubTopicsList.Add(new SUB_TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubTopic.ItemsSource = SubTopicsList;
                cmbSubTopic.SelectedIndex = 0;

                // SelectedValue is the company ID because BindCompanies set SelectedValuePath to
                // "ID".
                BindCompetitions(cmbCompany.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Topics and subtopics are reset before subjects are reloaded. Subjects are looked up by
        /// competition ID, not by company.
        /// </summary>
        private void cmbCompetition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //TOPICS
                cmbTopic.ItemsSource = null;
                List<TOPICS_TABLE> TopicsList = new List<TOPICS_TABLE>();
                TopicsList.Add(new TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbTopic.ItemsSource = TopicsList;
                cmbTopic.SelectedIndex = 0;

                //SUBTOPICS
                cmbSubTopic.ItemsSource = null;
                List<SUB_TOPICS_TABLE> SubTopicsList = new List<SUB_TOPICS_TABLE>();
                SubTopicsList.Add(new SUB_TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubTopic.ItemsSource = SubTopicsList;
                cmbSubTopic.SelectedIndex = 0;

                // Reloading subjects selects index 0, which in turn triggers
                // cmbSubjects_SelectionChanged whenever the selection actually changes.
                BindSubjects(cmbCompetition.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Only subtopics are reset here. Topics are then reloaded from the competition and subject
        /// IDs together, because BindTopics takes both.
        /// </summary>
        private void cmbSubjects_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                //SUBTOPICS
                cmbSubTopic.ItemsSource = null;
                List<SUB_TOPICS_TABLE> SubTopicsList = new List<SUB_TOPICS_TABLE>();
                SubTopicsList.Add(new SUB_TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubTopic.ItemsSource = SubTopicsList;
                cmbSubTopic.SelectedIndex = 0;

                BindTopics(cmbCompetition.SelectedValue.ToString(), cmbSubjects.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// The topic is the last level with a child, so this handler resets nothing and only
        /// reloads subtopics for the chosen topic.
        /// </summary>
        private void cmbTopic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                BindSubtopics(cmbTopic.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region Button Events
        /// <summary>
        /// Adds the current selection as a filter after three checks. Company and competition must
        /// be real choices, not -1. The exact five-ID combination must not already exist. No
        /// broader saved filter may already cover it. It then re-binds the list and resets the
        /// form.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // "-1" is the ID of the "-NA-" placeholder; subject, topic and subtopic may stay
                // at -1, meaning all of that level.
                if (cmbCompany.SelectedValue.ToString() == "-1")
                {
                    MessageBox.Show("Select Company", "Warning");
                    return;
                }
                else if (cmbCompetition.SelectedValue.ToString() == "-1")
                {
                    MessageBox.Show("Select Competition", "Warning");
                    return;
                }

                // Exact duplicate: all five trimmed IDs equal to a saved filter.
                clsFilters currentfilter = FiltersList.Where(x => x.CompanyID == Convert.ToString(cmbCompany.SelectedValue).Trim() &&
                                                                 x.CompetitionID == Convert.ToString(cmbCompetition.SelectedValue).Trim() &&
                                                                 x.SubjectID == Convert.ToString(cmbSubjects.SelectedValue).Trim() &&
                                                                 x.TopicID == Convert.ToString(cmbTopic.SelectedValue).Trim() &&
                                                                 x.SubtopicID == Convert.ToString(cmbSubTopic.SelectedValue).Trim()).FirstOrDefault();
                if (currentfilter != null)
                {
                    MessageBox.Show("Filter already exists", "Warning");
                    return;
                }

                // Covering-filter check. For each saved filter, any subject, topic or subtopic
                // stored as "-1" is compared with "-1" and so matches whatever is selected now.
                // Example: a saved filter with subject 5 and topic -1 matches a new selection of
                // subject 5 and topic 12, so the narrower filter is rejected. Company and
                // competition must still match exactly.
                currentfilter = FiltersList.Where(x => x.CompanyID == Convert.ToString(cmbCompany.SelectedValue).Trim() &&
                                                                 x.CompetitionID == Convert.ToString(cmbCompetition.SelectedValue).Trim() &&
                                                                 x.SubjectID == (x.SubjectID == "-1" ? "-1" : Convert.ToString(cmbSubjects.SelectedValue).Trim()) &&
                                                                 x.TopicID == (x.TopicID == "-1" ? "-1" : Convert.ToString(cmbTopic.SelectedValue).Trim()) &&
                                                                 x.SubtopicID == (x.SubtopicID == "-1" ? "-1" : Convert.ToString(cmbSubTopic.SelectedValue).Trim())).FirstOrDefault();

                if (currentfilter != null)
                {
                    MessageBox.Show("Parent filter already exists", "Warning");
                    return;
                }

                // Without a typed name the default is numbered from the current count. With two
                // filters the new one is "Filter : 3". After removals a number already in use can
                // be produced again.
                string filterDisplayName = "";
                if (txtFilterName.Text.Trim() != "")
                    filterDisplayName = txtFilterName.Text.Trim();
                else
                    filterDisplayName = "Filter : " + (FiltersList.Count() + 1).ToString();

                // Id comes from DateTime.Now.Ticks and is the key the remove handler looks up.
                // Both the IDs (for querying and duplicate checks) and the display texts (for
                // icFilters) are stored.
                FiltersList.Add(new clsFilters()
                {
                    Id = DateTime.Now.Ticks,
                    FilterName = filterDisplayName,
                    CompanyID = Convert.ToString(cmbCompany.SelectedValue).Trim(),
                    Company = Convert.ToString(cmbCompany.Text).Trim(),
                    CompetitionID = Convert.ToString(cmbCompetition.SelectedValue).Trim(),
                    Competition = Convert.ToString(cmbCompetition.Text).Trim(),
                    SubjectID = Convert.ToString(cmbSubjects.SelectedValue).Trim(),
                    Subject = Convert.ToString(cmbSubjects.Text).Trim(),
                    TopicID = Convert.ToString(cmbTopic.SelectedValue).Trim(),
                    Topic = Convert.ToString(cmbTopic.Text).Trim(),
                    SubtopicID = Convert.ToString(cmbSubTopic.SelectedValue).Trim(),
                    Subtopic = Convert.ToString(cmbSubTopic.Text).Trim(),
                });

                icFilters.ItemsSource = null;
                icFilters.ItemsSource = FiltersList;

                // Right after an Add the list is never empty, so the no-filters label is
                // collapsed; the same toggle is repeated after removals.
                if (FiltersList.Count > 0)
                    lblNoFiltersMsg.Visibility = Visibility.Collapsed;
                else
                    lblNoFiltersMsg.Visibility = Visibility.Visible;

                // btnCancel_Click uses neither of its arguments, so calling it with nulls just
                // resets the form for the next filter.
                btnCancel_Click(null, null);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Resets the chain from the deepest level up, then the company and the filter name.
        /// Competition gets its own placeholder list here. When cmbCompany was already at index 0,
        /// no selection event fires and competition keeps that placeholder. Otherwise
        /// cmbCompany_SelectionChanged reloads competitions for company ID -1.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //SUBTOPICS
                cmbSubTopic.ItemsSource = null;
                List<SUB_TOPICS_TABLE> SubTopicsList = new List<SUB_TOPICS_TABLE>();
                SubTopicsList.Add(new SUB_TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubTopic.ItemsSource = SubTopicsList;
                cmbSubTopic.SelectedIndex = 0;

                //TOPICS
                cmbTopic.ItemsSource = null;
                List<TOPICS_TABLE> TopicsList = new List<TOPICS_TABLE>();
                TopicsList.Add(new TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                cmbTopic.ItemsSource = TopicsList;
                cmbTopic.SelectedIndex = 0;

                //SUBJECTS
                cmbSubjects.ItemsSource = null;
                List<SUBJECTS_TABLE> SubjectsList = new List<SUBJECTS_TABLE>();
                SubjectsList.Add(new SUBJECTS_TABLE() { ID = -1, Name = "-NA-" });
                cmbSubjects.ItemsSource = SubjectsList;
                cmbSubjects.SelectedIndex = 0;

                //COMPETITION
                cmbCompetition.ItemsSource = null;
                List<COMPETITION_TABLE> CompetitionsList = new List<COMPETITION_TABLE>();
                CompetitionsList.Add(new COMPETITION_TABLE() { ID = -1, Name = "-NA-" });
                cmbCompetition.ItemsSource = CompetitionsList;
                cmbCompetition.SelectedIndex = 0;

                // Index 0 is the company "-NA-" placeholder that BindCompanies inserts first.
                cmbCompany.SelectedIndex = 0;
                txtFilterName.Text = "";
            }
            catch (Exception ex)
            {
               
            }
        }
        /// <summary>
        /// The clicked Image must carry the filter's Id in its Tag as a boxed long, because the
        /// unboxing cast throws for any other type and the catch then swallows the exception.
        /// Nothing changes unless the user confirms with Yes.
        /// </summary>
        private void RemoveFilter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Are you sure to remove this filter ?", "Confirmation", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    if (FiltersList.Count > 0)
                    {
                        System.Windows.Controls.Image image = (System.Windows.Controls.Image)sender;
                        // Ids are clock ticks, so FirstOrDefault finds at most the one filter
                        // created at that tick; a null result means no list change.
                        var filter = FiltersList.Where(x => x.Id == (long)image.Tag).FirstOrDefault();

                        if (filter != null)
                            FiltersList.Remove(filter);

                        icFilters.ItemsSource = null;
                        icFilters.ItemsSource = FiltersList;

                        if (FiltersList.Count > 0)
                            lblNoFiltersMsg.Visibility = Visibility.Collapsed;
                        else
                            lblNoFiltersMsg.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Validates the environment and inputs on the UI thread, then builds the paper on a
        /// BackgroundWorker. Only after the worker completes does it open the instructions window
        /// and, from there, the player. Every early return happens before the popup is shown or the
        /// window is disabled.
        /// </summary>
        private void btnCreateTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // fnCheckRecordersAndMonitors returns true when a blocking condition was found and
                // already reported to the user.
                if (fnCheckRecordersAndMonitors())
                    return;

                // When the global device flag is off, Utils.ExitApp(true) is called before any
                // paper is built.
                if (!Utils.IsDeviceEnabled_gbl)
                    Utils.ExitApp(true);

                // Clearing the path keeps the completion handler from reopening an earlier run's
                // file when this run writes nothing.
                xmlPath = "";
                // Zero means "no duration entered"; it is replaced later by the summed question
                // durations.
                int TotalDuration = 0;
                int iTotalQuestions = 0;
                bool IsPreviousYearQuestions = false;
                bool IsQuestionLevelTiming = false;
                // These lists are created here and filled inside the worker lambda, which captures
                // them.
                List<QUESTION_BANK_TABLE> finalQsns = new List<QUESTION_BANK_TABLE>();
                List<QUESTION_BANK_TABLE> distinctFilter = new List<QUESTION_BANK_TABLE>();
                List<QUESTION_BANK_TABLE> allFilter = new List<QUESTION_BANK_TABLE>();
                List<QUESTION_BANK_TABLE> singleFilter = new List<QUESTION_BANK_TABLE>();

                //TOTAL DURATION
                if (txtTotalDuration.Text.Trim() == "" || txtTotalDuration.Text.Trim() == "0" || !txtTotalDuration.Text.All(Char.IsDigit))
                {
                    //NOT MENTIONED ,THEN TAKE THE SUM DURATION OF QUESTIONS
                }
                else
                    TotalDuration = Convert.ToInt32(txtTotalDuration.Text.Trim());

                //TOTAL QUESTIONS
                if (txtTotalQuestions.Text.Trim() == "" || txtTotalQuestions.Text.Trim() == "0" || !txtTotalQuestions.Text.All(Char.IsDigit))
                {
                    // The total must be digits only and not "0", so "", "0" and "12a" are all
                    // rejected here.
                    MessageBox.Show("Enter valid total no.of questions required for the test.!", "Warning");
                    txtTotalQuestions.Text = "";
                    txtTotalQuestions.Focus();
                    return;
                }

                // Conversion can still throw for digit strings too large for Int32; the outer
                // catch logs that.
                iTotalQuestions = Convert.ToInt32(txtTotalQuestions.Text.Trim());

                //GET COMPOSITION
                IsPreviousYearQuestions = Convert.ToBoolean(chkPreviousYearQuestions.IsChecked);
                IsQuestionLevelTiming = Convert.ToBoolean(chkQuestionLevelTiming.IsChecked);

                int ipEasy = 0;
                int ipMedium = 0;
                int ipHard = 0;

                // An empty box falls back to its watermark text. Composition_TextChanged keeps
                // that text set to a computed default padded with leading spaces, and Trim removes
                // the padding before conversion.
                ipEasy = Convert.ToInt32(txtEasy.Text.Trim() != "" ? txtEasy.Text.Trim() : WaterMarkTextHelper.GetWatermarkActualText(txtEasy).Trim());
                ipMedium = Convert.ToInt32(txtMedium.Text.Trim() != "" ? txtMedium.Text.Trim() : WaterMarkTextHelper.GetWatermarkActualText(txtMedium).Trim());
                ipHard = Convert.ToInt32(txtHard.Text.Trim() != "" ? txtHard.Text.Trim() : WaterMarkTextHelper.GetWatermarkActualText(txtHard).Trim());

                // The three percentages must total exactly 100: 30/40/30 passes, while 30/40/40
                // and 30/40/20 fail.
                if (ipEasy + ipMedium + ipHard != 100)
                {
                    MessageBox.Show("Enter valid composition or leave it as default.!", "Warning");
                    txtEasy.Focus();
                    return;
                }

                // The popup is shown modeless, with this window disabled underneath so no filter
                // or input can change while the worker reads them.
                popup = new PopUp();
                popup.ProgressLable.Text = "Preparing test paper.";
                if (!popup.IsActive)
                {
                    IsEnabled = false;
                    popup.Owner = this;
                    enableCloseWindow = false;
                    popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    popup.Show();
                    isPopUpActive = true;
                }

                // DoWork runs on a thread-pool thread. It reads values captured before the start:
                // the filters, the flags, the percentages and the total. It writes xmlPath, which
                // RunWorkerCompleted reads back on the UI thread once the work is finished.
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += ((_a, _b) =>
                {
                    // One database query per saved filter, with results concatenated. A filter
                    // whose query throws is logged and skipped, so the others still contribute.
                    if (FiltersList.Count > 0)
                    {
                        foreach (var item in FiltersList)
                        {
                            try
                            {
                                singleFilter = new List<QUESTION_BANK_TABLE>();
                                singleFilter = DB_Helper.getInstance().getQuestionsForDynamicTestPaper(item.CompanyID, item.CompetitionID, item.SubjectID, item.TopicID, item.SubtopicID, IsPreviousYearQuestions, IsQuestionLevelTiming);
                                allFilter.AddRange(singleFilter);
                            }
                            catch (Exception ex)
                            {
                                Utils.LogFile(ex.Message, ex.ToString(), "");
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            singleFilter = new List<QUESTION_BANK_TABLE>();
                            // Without any filter, every level is passed as "-1", so the query is
                            // limited only by the previous-year and question-level-timing flags.
                            singleFilter = DB_Helper.getInstance().getQuestionsForDynamicTestPaper("-1", "-1", "-1", "-1", "-1", IsPreviousYearQuestions, IsQuestionLevelTiming);
                            allFilter.AddRange(singleFilter);
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // Overlapping filters can return the same question twice. Grouping by ID keeps
                    // the first row of each group, so every question counts once.
                    if (allFilter.Count > 0)
                        distinctFilter = allFilter.GroupBy(p => p.ID).Select(g => g.First()).ToList();

                    // With too few distinct questions a warning is shown and nothing is
                    // serialized. xmlPath stays "", so the completion handler only closes the
                    // popup.
                    if (iTotalQuestions > distinctFilter.Count)
                    {
                        MessageBox.Show("Filtered questions (i.e " + distinctFilter.Count + ") are lesser than \ntotal no. of questions required for the test.\nSo, can't create the test.!", "Warning");
                    }
                    else
                    {
                        // AR1 to AR3 start as the percentage share of the total and end as the
                        // number of questions actually taken from each level.
                        int AR1 = 0; //REQUIRED NO OF EASY  QUESTIONS
                        int AR2 = 0;  //REQUIRED NO OF MEDIUM QUESTIONS
                        int AR3 = 0; //REQUIRED NO OF HARD   QUESTIONS

                        int FinalRequiredQuestionsCount = 0;

                        if (distinctFilter.Count > 0)
                        {
                            // ipEasy * iTotalQuestions / 100 is integer division, so it truncates
                            // before the cast and Math.Round receives a whole number. Example with
                            // 17 questions at 30/40/30: 510/100 gives 5, 680/100 gives 6, 510/100
                            // gives 5, a sum of 16.
                            AR1 = Convert.ToInt32(Math.Round((decimal)(ipEasy * iTotalQuestions / 100)));
                            AR2 = Convert.ToInt32(Math.Round((decimal)(ipMedium * iTotalQuestions / 100)));
                            AR3 = Convert.ToInt32(Math.Round((decimal)(ipHard * iTotalQuestions / 100)));

                            #region Rounding Logic

                            // Every share is truncated, so with percentages totalling 100 the sum
                            // is at most iTotalQuestions; in the example it is 16 against 17.
                            FinalRequiredQuestionsCount = AR1 + AR2 + AR3;

                            //SOMETIMES AR1,AR2,AR3 WONT EQUAL TO THAT ZERO < ? < iTotalQuestions ,THEN BASED ON AR1,AR2,AR3 CURRENT VALUES ,WE NEED INCREMENT BY 1 INTO THE AR1,AR2,AR3 (EQUALLY INCREMENT THE UNTIL SUM OF AR1,AR2,AR3 EQUALS TO EXACT REQ COUNT (iTotalQuestions).

                            while (FinalRequiredQuestionsCount < iTotalQuestions)
                            {
                                // Hands out the shortfall one question per step. A step goes to
                                // the level with the lowest count so far, provided its percentage
                                // is at least the smaller of the other two. The final branches
                                // give it to the largest percentage. Each step adds exactly one,
                                // so the while loop finishes after one pass. Example: with 5/6/5
                                // and one pending, AR1 ties lowest, and 30 >= min(40,30), so the
                                // result is 6/6/5 = 17.
                                int pending = iTotalQuestions - FinalRequiredQuestionsCount;
                                for (int i = 0; i < pending; i++)
                                {
                                    if (AR1 <= AR2 && AR1 <= AR3 && ipEasy >= Math.Min(ipMedium, ipHard))
                                        AR1++;
                                    else if (AR2 <= AR1 && AR2 <= AR3 && ipMedium >= Math.Min(ipEasy, ipHard))
                                        AR2++;
                                    else if (AR3 <= AR1 && AR3 <= AR2 && ipHard >= Math.Min(ipEasy, ipMedium))
                                        AR3++;
                                    else if (ipEasy >= ipMedium && ipEasy >= ipHard)
                                        AR1++;
                                    else if (ipMedium >= ipHard)
                                        AR2++;
                                    else
                                        AR3++;
                                }

                                // After the inner loop this equals iTotalQuestions, which ends the
                                // while loop.
                                FinalRequiredQuestionsCount = AR1 + AR2 + AR3;
                            }

                            #endregion


                            //CHECK THE AVAILABILITY BY DIFFICUALTY LEVELS
                            int AvailableEasyCount = distinctFilter.Where(x => x.DifficultyLevel == 1).Count();
                            // Availability per level among the distinct questions. DifficultyLevel
                            // 1, 2 and 3 are the easy, medium and hard levels named in the
                            // comments below.
                            int AvailableMediumCount = distinctFilter.Where(x => x.DifficultyLevel == 2).Count();
                            int AvailableHardCount = distinctFilter.Where(x => x.DifficultyLevel == 3).Count();

                            // Console trace of available versus required counts per level.
                            Console.WriteLine("Ava : {0},{1},{2}", AvailableEasyCount, AvailableMediumCount, AvailableHardCount);
                            Console.WriteLine("Req : {0},{1},{2}", AR1, AR2, AR3);

                            // A positive value is a shortage at that level and a negative value is
                            // spare questions. Example: required 6/6/5 and available 4/10/8 give
                            // 2, -4 and -3.
                            int EasyPending = AR1 - AvailableEasyCount;
                            int MediumPending = AR2 - AvailableMediumCount;
                            int HardPending = AR3 - AvailableHardCount;

                            int FinalEasyCount = AR1;
                            int FinalMediumCount = AR2;
                            int FinalHardCount = AR3;

                            // A short level is capped at what it has; its shortage is then pushed
                            // to the other levels below.
                            if (EasyPending > 0)
                                FinalEasyCount = AvailableEasyCount;
                            if (MediumPending > 0)
                                FinalMediumCount = AvailableMediumCount;
                            if (HardPending > 0)
                                FinalHardCount = AvailableHardCount;

                            //MOVE THE SHORTAGE OF A LEVEL TO THE LEVELS HAVING SPARE QUESTIONS
                            if (EasyPending > 0 && AR1 != 0)
                            {
                                // Moves the easy shortage one question at a time, to medium then
                                // to hard, while they have spare. Example: a shortage of 2 gives
                                // medium 7 and hard 6, ending at 4/7/6 = 17. The loop keeps going
                                // until the spares absorb the whole shortage. The earlier check
                                // that distinct questions at least match the total supplies those
                                // spares when every question has level 1, 2 or 3.
                                while (EasyPending > 0)
                                {
                                    if (MediumPending < 0 && EasyPending != 0)
                                    {
                                        FinalMediumCount++;
                                        EasyPending--;
                                        MediumPending++;
                                    }
                                    if (HardPending < 0 && EasyPending != 0)
                                    {
                                        FinalHardCount++;
                                        EasyPending--;
                                        HardPending++;
                                    }
                                }
                            }

                            // Same redistribution for a medium shortage, offered first to easy and
                            // then to hard, using whatever spare is left after the easy pass.
                            if (MediumPending > 0 && AR2 != 0)
                            {
                                while (MediumPending > 0)
                                {
                                    if (EasyPending < 0 && MediumPending != 0)
                                    {
                                        FinalEasyCount++;
                                        MediumPending--;
                                        EasyPending++;
                                    }
                                    if (HardPending < 0 && MediumPending != 0)
                                    {
                                        FinalHardCount++;
                                        MediumPending--;
                                        HardPending++;
                                    }
                                }
                            }

                            // Same redistribution for a hard shortage, offered to easy and then to
                            // medium.
                            if (HardPending > 0 && AR3 != 0)
                            {
                                while (HardPending > 0)
                                {
                                    if (EasyPending < 0 && HardPending != 0)
                                    {
                                        FinalEasyCount++;
                                        HardPending--;
                                        EasyPending++;
                                    }
                                    if (MediumPending < 0 && HardPending != 0)
                                    {
                                        FinalMediumCount++;
                                        HardPending--;
                                        MediumPending++;
                                    }
                                }
                            }

                            Console.WriteLine("-----------");
                            Console.WriteLine("AR3 : {0},{1},{2}", FinalEasyCount, FinalMediumCount, FinalHardCount);

                            // The adjusted per-level counts replace the shares; they drive the
                            // Take calls below.
                            AR1 = FinalEasyCount;
                            AR2 = FinalMediumCount;
                            AR3 = FinalHardCount;
                        }

                        // Each level is shuffled by ordering on fresh Guids, cut to its count,
                        // then shuffled and cut again. Question order within a level is therefore
                        // random, but finalQsns stays grouped easy, then medium, then hard. Take
                        // returns fewer items when a level holds fewer.
                        finalQsns.AddRange(distinctFilter.Where(x => x.DifficultyLevel == 1) //EASY
                                  .OrderBy(x => Guid.NewGuid())
                                  .Take(AR1)
                                  .ToList<QUESTION_BANK_TABLE>()
                                  .OrderBy(
                                   arg => Guid.NewGuid()
                                   )
                                  .Take(AR1));

                        finalQsns.AddRange(distinctFilter.Where(x => x.DifficultyLevel == 2) //MEDIUM
                                      .OrderBy(x => Guid.NewGuid())
                                      .Take(AR2)
                                      .ToList<QUESTION_BANK_TABLE>()
                                      .OrderBy(
                                       arg => Guid.NewGuid()
                                       )
                                      .Take(AR2));

                        finalQsns.AddRange(distinctFilter.Where(x => x.DifficultyLevel == 3) //HARD
                                               .OrderBy(x => Guid.NewGuid())
                                               .Take(AR3)
                                               .ToList<QUESTION_BANK_TABLE>()
                                               .OrderBy(
                                                arg => Guid.NewGuid()
                                                )
                                               .Take(AR3));

                        // When no duration was entered, the question durations are summed and
                        // divided by 60 with the fraction dropped. Durations 180, 180 and 150 sum
                        // to 510 and give 8.
                        if (TotalDuration == 0)
                            TotalDuration = (int)(finalQsns.Sum(item => Convert.ToDouble(item.Duration)) / 60);

                        //GENERATE XML 
                        Test objTest = new Test();

                        objTest.Tests = new Tests();
                        objTest.Tests.TestPaper = new TestPaperHelpers();
                        // The id "-1" and the fixed title are constant for every generated paper.
                        // The question count and total marks come from finalQsns, and CreatedBy is
                        // the logged-in student ID.
                        objTest.Tests.TestPaper.Id = "-1";
                        objTest.Tests.TestPaper.Title = "Dynamic test paper";
                        objTest.Tests.TestPaper.CreatedBy = DB_Helper.getInstance().getStudentLoginID();
                        objTest.Tests.TestPaper.NumberOfQuestions = finalQsns.Count().ToString();
                        objTest.Tests.TestPaper.TotalMarks = finalQsns.Sum(item => Convert.ToDouble(item.MaxMarks)).ToString();
                        objTest.Tests.TestPaper.Duration = TotalDuration.ToString();
                        objTest.Tests.TestPaper.Instructions = "";
                        objTest.Tests.TestPaper.CanBePaused = "false";
                        objTest.Tests.TestPaper.Calculator = "true";
                        objTest.Tests.TestPaper.QuestionLevelTiming = IsQuestionLevelTiming ? "true" : "false";
                        // The paper expires one day after creation, with the date written as
                        // M/d/yyyy under the invariant culture. It allows one attempt, cannot be
                        // paused and does not submit results.
                        objTest.Tests.TestPaper.ExpiryDate = DateTime.Now.AddDays(1).ToString("M/d/yyyy", CultureInfo.InvariantCulture);
                        objTest.Tests.TestPaper.ExpiryCount = "1";
                        objTest.Tests.TestPaper.SubmitResults = "false";

                        objTest.Tests.TestPaper.Questions = new Questions();
                        // Questions are numbered from 1 in finalQsns order. An empty Duration
                        // string becomes "180". Options are fetched with a separate DB_Helper call
                        // per question while ToList runs the projection.
                        objTest.Tests.TestPaper.Questions.Question = finalQsns.Select((x, index) => new TestPaper.Question
                        {
                            Id = x.ID.ToString(),
                            MaxMarks = x.MaxMarks.ToString(),
                            NegativeMarks = x.NegativeMarks.ToString(),
                            QuestionType = x.Type.ToString(),
                            QuestionLevel = x.DifficultyLevel.ToString(),
                            _Question = x.Question,
                            QuestionNumber = (index + 1).ToString(),
                            QuestionImage = x.ImagePath,
                            QuestionUploadImageValue = "",
                            IsImageQuestion = x.IsQuestionImage.ToString(),
                            Answer = x.Answer,
                            Duration = Convert.ToString(x.Duration) == "" ? "180" : x.Duration.ToString(),
                            Year = x.Year.ToString(),
                            Is_answer_explanantion_has_image = x.AnswerExplanationHasImage.ToString(),
                            Answer_explanation_image_path = x.AnswerExplanationImagePath,
                            Answer_explanation = x.AnswerExplanation,
                            UrlAnswerExplanationValue = "",
                            UrlQuestionValue = "",
                            Options = new Options
                            {
                                Option = DB_Helper.getInstance().getQuestionOptions(x.ID.ToString()).Select(item => new TestPaper.Option { Id = item.Id.ToString(), Value = item.Value, OptionImagePath = item.ImagePath, IsOptionImage = item.IsOptionImage.ToString() }).ToList(),
                            }
                        }).ToList();

                        // The serializer is built for the Test type. xmlPath is assigned only
                        // here, so a non-empty path means a paper file was written in this run.
                        XmlSerializer serializer = new XmlSerializer(objTest.GetType());
                        xmlPath = PELRARA.Utils.GetTempFilePath();

                        // Disposing the writer flushes and closes the file before
                        // RunWorkerCompleted hands the path to other windows.
                        using (StreamWriter sw = new StreamWriter(xmlPath))
                        {
                            serializer.Serialize(sw, objTest);
                        }
                    }
                });
                worker.WorkerReportsProgress = true;
                // BackgroundWorker raises this on the UI thread when started from it. The window
                // is re-enabled and the popup closed first, so that happens whether the work
                // succeeded or not.
                worker.RunWorkerCompleted += ((_a, _b) =>
                {
                    IsEnabled = true;
                    enableCloseWindow = true;
                    popup.Close();
                    isPopUpActive = false;
                    Activate();

                    // An exception escaping DoWork arrives here as _b.Error and is logged, and no
                    // window opens. Per-filter query failures never reach this point.
                    if (_b.Error != null)
                        Utils.LogFile(_b.Error.Message, _b.Error.ToString(), "");
                    else if (xmlPath != "")
                    {
                        // The instructions window reads the generated file. Resume and the
                        // valid-till/remaining-attempts panel are hidden because this paper is a
                        // one-off.
                        TestPlayerInstructions objTestPlayerInstructions = new TestPlayerInstructions(xmlPath);
                        ///Resume button is hidden for Dynamic paper
                        objTestPlayerInstructions.btnResumeTest.Visibility = Visibility.Collapsed;
                        objTestPlayerInstructions.spValidTillAndRemainingAttempt.Visibility = Visibility.Collapsed;
                        // Cancel only closes the instructions window; the generated file and this
                        // window stay as they are.
                        objTestPlayerInstructions.btnCancel.Click += ((_c, _f) =>
                        {
                            objTestPlayerInstructions.Close();
                        });

                        // Starting re-checks the global device flag, opens TestPlayer on the same
                        // file and marks it as a dynamic, valid paper. It then hides this window
                        // and closes the instructions.
                        objTestPlayerInstructions.btnStartTest.Click += ((_g, _i) =>
                        {
                            if (!Utils.IsDeviceEnabled_gbl)
                            {
                                Utils.ExitApp(true);
                            }

                            TestPlayer tp = new TestPlayer(xmlPath, "\\");
                            tp.IsDynamicTestPaper = true;
                            tp.validTestPaper = true;

                            // This window is only hidden while the player runs, so it is closed
                            // when the player closes.
                            tp.Closed += ((_d, _h) =>
                            {
                                isPlayerOrReaderOpened = false;
                                this.Close();
                            });
                            tp.Show();
                            Hide();
                            isPlayerOrReaderOpened = true;
                            objTestPlayerInstructions.Close();
                        });
                        // ShowDialog blocks the completion handler until the instructions window
                        // closes, whether by Cancel or by Start.
                        objTestPlayerInstructions.Owner = this;
                        objTestPlayerInstructions.ShowDialog();
                    }
                });
                // RunWorkerAsync returns at once, so the surrounding catch covers only the
                // synchronous validation and setup.
                worker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #endregion

        #region Textbox Events

        /// <summary>
        /// Filter names allow ASCII letters, digits and spaces; a keystroke that is any other
        /// character is blocked.
        /// </summary>
        private void txtFilterName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^0-9A-Za-z ]+$");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Recomputes defaults for the empty percentage boxes and shows all three as watermarks.
        /// Empty boxes count as -1. What remains of 100 after the filled boxes is split evenly over
        /// the empty ones by integer division, and negatives clamp to 0. Example: with Easy 33 and
        /// the rest empty, 67/2 gives 33 each.
        /// </summary>
        private void Composition_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                Dictionary<string, int> percentages = new Dictionary<string, int>();
                percentages.Add("Easy", txtEasy.Text.Trim() == "" ? -1 : Convert.ToInt32(txtEasy.Text.Trim()));
                percentages.Add("Medium", txtMedium.Text.Trim() == "" ? -1 : Convert.ToInt32(txtMedium.Text.Trim()));
                percentages.Add("Hard", txtHard.Text.Trim() == "" ? -1 : Convert.ToInt32(txtHard.Text.Trim()));

                // Non-digit text makes Convert.ToInt32 throw, and the catch then leaves the
                // watermarks unchanged.
                int emptyItemsCount = percentages.Where(x => x.Value == -1).Count();
                int filledItemsSum = percentages.Where(x => x.Value != -1).Sum(x => x.Value);

                if (emptyItemsCount != 0)
                {
                    // Records the first empty level visited, in the order Hard, Medium, Easy; that
                    // level receives any rounding point.
                    string levelToRoundUp = "";
                    if (percentages["Hard"] == -1)
                    {
                        percentages["Hard"] = (100 - filledItemsSum) / emptyItemsCount;
                        if (levelToRoundUp == "")
                            levelToRoundUp = "Hard";
                        if (percentages["Hard"] < 0)
                            percentages["Hard"] = 0;
                    }

                    if (percentages["Medium"] == -1)
                    {
                        percentages["Medium"] = (100 - filledItemsSum) / emptyItemsCount;
                        if (levelToRoundUp == "")
                            levelToRoundUp = "Medium";
                        if (percentages["Medium"] < 0)
                            percentages["Medium"] = 0;
                    }

                    if (percentages["Easy"] == -1)
                    {
                        percentages["Easy"] = (100 - filledItemsSum) / emptyItemsCount;
                        if (levelToRoundUp == "")
                            levelToRoundUp = "Easy";
                        if (percentages["Easy"] < 0)
                            percentages["Easy"] = 0;
                    }

                    // When the filled sum is at most 100, the division loses at most one point.
                    // 100 split three ways leaves 1, and any split two ways leaves 0 or 1, so one
                    // +1 reaches 100. Example: 33/33/33 becomes 33/33/34 with Hard rounded up.
                    if (percentages["Easy"] + percentages["Medium"] + percentages["Hard"] < 100)
                    {
                        percentages[levelToRoundUp] += 1;
                    }
                }

                // Pads each value to four characters with leading spaces, so 5 becomes "   5", 35
                // becomes "  35" and 100 becomes " 100". btnCreateTest_Click trims this padding
                // when it falls back to the watermark.
                PELRARA.WaterMarkTextHelper.SetWatermarkText(txtEasy, ((percentages["Easy"].ToString().Length != 1) ? (percentages["Easy"].ToString().Length == 2 ? "  " : " ") : "   ") + percentages["Easy"]);
                PELRARA.WaterMarkTextHelper.SetWatermarkText(txtMedium, ((percentages["Medium"].ToString().Length != 1) ? (percentages["Medium"].ToString().Length == 2 ? "  " : " ") : "   ") + percentages["Medium"]);
                PELRARA.WaterMarkTextHelper.SetWatermarkText(txtHard, ((percentages["Hard"].ToString().Length != 1) ? (percentages["Hard"].ToString().Length == 2 ? "  " : " ") : "   ") + percentages["Hard"]);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Check Video Recorders And Laptop Monitors
        /// <summary>
        /// Returns true to stop test creation. The checks run in order: Aero theme, monitor count,
        /// monitor physical size, then screen-recording apps. The first failure shows a message and
        /// returns. An exception inside any check returns false.
        /// </summary>
        private bool fnCheckRecordersAndMonitors()
        {
            try
            {
                // Calls DisableAero(false) and re-checks; the message is shown only if Aero is
                // still off after that call.
                if (!Utils.checkAeroEnabled())
                {
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBoxResult result = MessageBox.Show("Windows Aero theme has to be enabled for content playback.\n" +
                            "To enable it, follow steps as below.\n" +
                            "1. Right click on 'desktop'\n" +
                            "2. Select 'Personalize'\n" +
                            "3. select 'Theme settings'\n" +
                            "4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'",
                        "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return true;
                    }
                }

                // The monitor limit comes from the "MaxAllowedScreens" key of App2.config; a count
                // above it blocks.
                int AllowedScreenCount = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                if (ScreenDetector.GetDesktopMonitorsCount() > AllowedScreenCount)
                {
                    MessageBox.Show("You are running app in multiple monitor(s)\n" +
                       "Maximum " + AllowedScreenCount + " monitor(s) are allolwed\n" +
                       "Please disconnect others and try again."
                            , "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }

                bool lgMonitorDetected = false;
                // The maximum size comes from DB metadata. Each monitor's physical size is
                // converted to inches and compared with it, and the first one larger ends the
                // loop.
                int TotalAllowedMonitorSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                foreach (var item in ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    double MonitorSize = ScreenDetector.GetMonitorSizeInMMToInches(item);
                    if (MonitorSize > TotalAllowedMonitorSize)
                    {
                        lgMonitorDetected = true;
                        break;
                    }
                }

                if (lgMonitorDetected)
                {
                    MessageBox.Show("You are running app in large monitor(s)\n" +
                      "Maximum " + TotalAllowedMonitorSize + " inches monitor(s) are allolwed\n" +
                      "Please connect to monitor(s) with allowed size and try again."
                           , "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }

                // clearApps runs before each checkVideoRecorders call. The keys of the returned
                // collection are the application names joined into the message.
                CheckvideoForCapturingApps.clearApps();

                var activeScreenRecorders = CheckvideoForCapturingApps.checkVideoRecorders();

                if (activeScreenRecorders.Count > 0)
                {
                    string output = String.Join(",\n", activeScreenRecorders.Select(x => x.Key));
                    MessageBoxResult result = MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + output + "\nThis needs to be closed while running SHIELD.", "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }
        #endregion

        #endregion
        #region Functions
        /// <summary>
        /// Puts the "-NA-" placeholder at index 0 so the initial selection means "none". The
        /// DisplayMemberPath and SelectedValuePath settings make SelectedValue return the row ID
        /// that the handlers convert to a string.
        /// </summary>
        void BindCompanies()
        {
            try
            {
                List<COMPANY_TABLE> CompaniesList = new List<COMPANY_TABLE>();
                CompaniesList.Add(new COMPANY_TABLE() { ID = -1, Name = "-NA-" });
                CompaniesList.AddRange(DB_Helper.getInstance().getCompanies());

                cmbCompany.ItemsSource = CompaniesList;
                cmbCompany.DisplayMemberPath = "Name";
                cmbCompany.SelectedValuePath = "ID";
                cmbCompany.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads competitions for the given company ID, placeholder first; "-1" arrives here when
        /// the company placeholder is selected.
        /// </summary>
        void BindCompetitions(string CompanyID)
        {
            try
            {
                List<COMPETITION_TABLE> CompetitionList = new List<COMPETITION_TABLE>();
                CompetitionList.Add(new COMPETITION_TABLE() { ID = -1, Name = "-NA-" });
                CompetitionList.AddRange(DB_Helper.getInstance().getCompetitions(CompanyID));

                cmbCompetition.ItemsSource = CompetitionList;
                cmbCompetition.DisplayMemberPath = "Name";
                cmbCompetition.SelectedValuePath = "ID";
                cmbCompetition.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads subjects for a competition, placeholder first. Selecting index 0 lets the subject
        /// selection handler reload topics.
        /// </summary>
        void BindSubjects(string CompetitionID)
        {
            try
            {
                List<SUBJECTS_TABLE> SubjectsList = new List<SUBJECTS_TABLE>();
                SubjectsList.Add(new SUBJECTS_TABLE() { ID = -1, Name = "-NA-" });
                SubjectsList.AddRange(DB_Helper.getInstance().getSubjects(CompetitionID));
                cmbSubjects.ItemsSource = SubjectsList;
                cmbSubjects.DisplayMemberPath = "Name";
                cmbSubjects.SelectedValuePath = "ID";
                cmbSubjects.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Topics depend on both the competition and the subject, so both IDs are passed through.
        /// </summary>
        void BindTopics(string CompetitionID, string SubjectID)
        {
            try
            {
                List<TOPICS_TABLE> TopicsList = new List<TOPICS_TABLE>();
                TopicsList.Add(new TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                TopicsList.AddRange(DB_Helper.getInstance().getTopics(CompetitionID, SubjectID));

                cmbTopic.ItemsSource = TopicsList;
                cmbTopic.DisplayMemberPath = "Name";
                cmbTopic.SelectedValuePath = "ID";
                cmbTopic.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads subtopics for a topic, placeholder first; subtopics are the last level of the
        /// chain.
        /// </summary>
        void BindSubtopics(string TopicID)
        {
            try
            {
                List<SUB_TOPICS_TABLE> SubTopicsList = new List<SUB_TOPICS_TABLE>();
                SubTopicsList.Add(new SUB_TOPICS_TABLE() { ID = -1, Name = "-NA-" });
                SubTopicsList.AddRange(DB_Helper.getInstance().getSubtopics(TopicID));

                cmbSubTopic.ItemsSource = SubTopicsList;
                cmbSubTopic.DisplayMemberPath = "Name";
                cmbSubTopic.SelectedValuePath = "ID";
                cmbSubTopic.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        /// <summary>
        /// One saved filter. The five ID strings are trimmed combo values compared by btnAdd_Click
        /// and passed to the question query. The matching name fields hold the displayed texts. Id
        /// holds clock ticks and is the key used for removal.
        /// </summary>
        public class clsFilters
        {
            public long Id { get; set; }
            public string FilterName { get; set; }
            public string Company { get; set; }
            public string CompanyID { get; set; }
            public string Competition { get; set; }
            public string CompetitionID { get; set; }
            public string Subject { get; set; }
            public string SubjectID { get; set; }
            public string Topic { get; set; }
            public string TopicID { get; set; }
            public string Subtopic { get; set; }
            public string SubtopicID { get; set; }

        }
    }
}
