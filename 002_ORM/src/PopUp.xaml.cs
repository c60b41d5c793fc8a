/*
 * Defines a WPF window that the Alt+F4 keyboard shortcut cannot close.
 */
using System.Windows;
using System.Windows.Input;

namespace PELRARA
{
    /// <summary>
    /// Interação lógica para PopUp.xaml
    /// </summary>
    public partial class PopUp : Window
    {
        public PopUp()
        {
            InitializeComponent();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as a system key, so SystemKey is checked instead of Key, and marking
            // the event handled keeps the window open.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
                e.Handled = true;
            else
                base.OnPreviewKeyDown(e);
        }
    }
}
