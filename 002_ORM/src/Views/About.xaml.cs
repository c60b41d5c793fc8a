using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for About.xaml: the callers (the About menu items) fill its text blocks
    /// from App2.config and show it as a dialog.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
