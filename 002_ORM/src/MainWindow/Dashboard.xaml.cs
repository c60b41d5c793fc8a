/*
 * Shows progress as a drill-down list. Each level is pushed on a stack with its breadcrumb title,
 * clicking an item loads the next level from the database, and Back pops a level and shows the one
 * beneath. ShowList is the single place that sets the title, items, empty-list label and Back
 * button from the top of the stack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SHIELD;
using SHA512 = System.Security.Cryptography.SHA512;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml: the learning progress by competition (a line opens its subjects, then
    /// topics, then sub-topics) or the reading progress by media type (a line opens its files); Back returns a level.
    /// </summary>
    public partial class Dashboard : Window
    {
        /// <summary>
        /// Stack of (title, items) levels; the top is shown, and the bottom is the starting list.
        /// </summary>
        private readonly Stack<Tuple<string, List<ProgressModel>>> lists = new Stack<Tuple<string, List<ProgressModel>>>();

        public Dashboard(bool readingProgress)
        {
            InitializeComponent();
            try
            {
                // A database failure here is logged, and the stack stays empty.
                ShowList(readingProgress ? "Reading Progress" : "Learning Progress", readingProgress
                    ? DB_Helper.getInstance().getMediaTypeWiseProgress() : DB_Helper.getInstance().getCompetitionWiseProgress());
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void ShowList(string title, List<ProgressModel> list)
        {
            // A null title means "redisplay the current top without pushing", as Back uses it. A
            // null list is stored as empty, so the Count check below cannot fail.
            if (title != null) lists.Push(Tuple.Create(title, list ?? new List<ProgressModel>()));
            lblTitle.Text = lists.Peek().Item1;
            icProgressList.ItemsSource = lists.Peek().Item2;
            lblNoProgress.Visibility = lists.Peek().Item2.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Back is enabled only above the first level, so a pop through the button never
            // empties the stack.
            btnBack.IsEnabled = lists.Count > 1;
        }

        private void btnProgress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProgressModel pm = (ProgressModel)((Button)sender).DataContext;
                DB_Helper db = DB_Helper.getInstance();
                // Breadcrumb from the current title: for example, "Learning Progress" plus an item
                // titled "Physics" gives "Learning Progress > Physics".
                string title = lists.Peek().Item1 + " > " + pm.pTitle;
                switch (pm.pType)
                {
                    case "Competition": ShowList(title, db.getSubjectWiseProgress(pm)); break;
                    case "Subject": ShowList(title, db.getTopicWiseProgress(pm)); break;
                    case "Topic": ShowList(title, db.getSubTopicWiseProgress(pm)); break;
                    // Leaf levels: clicking them loads nothing.
                    case "SubTopic": case "file": break;
                    // Any other pType is passed as a media type to getMediaTypeWiseProgress.
                    default: ShowList(title, db.getMediaTypeWiseProgress(pm.pType)); break;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            lists.Pop();
            ShowList(null, null);
        }
    }
}
