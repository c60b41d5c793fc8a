/*
 * A plain WPF window named ProgressBar that only loads its XAML.
 */
using System.Windows;

namespace PELRARA
{
    public partial class ProgressBar : Window
    {
        public ProgressBar()
        {
            InitializeComponent();
        }

    }
}
