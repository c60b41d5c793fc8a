// Stand-in for CefSharp.Wpf.ChromiumWebBrowser (no browser engine): a WPF control that shows its address and holds its handlers.
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new FrameworkPropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).addressText.Text = (string)e.NewValue ?? ""));

        private readonly TextBlock addressText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };

        public ChromiumWebBrowser()
        {
            Content = addressText;
        }

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }
    }
}
