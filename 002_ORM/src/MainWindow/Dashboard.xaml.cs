using System.Windows;
using System.Windows.Interop;
using SHA512 = System.Security.Cryptography.SHA512;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard : Window
    {
        public Dashboard()
        {
            InitializeComponent();
        }
    }
}
