// Stand-in for ActivityOverlay.ActivityControl (the busy overlay is not rebuilt): a plain, empty WPF control.
using System.Windows.Controls;

namespace ActivityOverlay
{
    public class ActivityControl : UserControl
    {
    }
}
