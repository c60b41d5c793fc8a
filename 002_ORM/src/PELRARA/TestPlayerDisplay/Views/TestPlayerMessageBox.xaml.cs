using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SHIELD
{
    /// <summary>
    /// Interaction logic for TestPlayerMessageBox.xaml
    /// </summary>
    public partial class TestPlayerMessageBox : Window
    {
        public bool IsOpened { get; set; }
        public TestPlayerMessageBox(PELRARA.TestPlayerModel objTestPlayerModel)
        {            
            InitializeComponent();
            // The XAML bindings of this box read from the model passed in.
            this.DataContext = objTestPlayerModel;
        }

        /// <summary>
        /// To drag the message box.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">MouseEventArgs</param>
        private void Mouse_DragMove(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // state is checked first.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
