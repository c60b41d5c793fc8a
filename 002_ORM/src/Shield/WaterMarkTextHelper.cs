using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace PELRARA
{
    // Attached property WatermarkText: a grey hint drawn inside an empty TextBox (the TextBox's
    // Text stays empty). DynamicTestPaper shows the default composition this way and reads it back
    // with GetWatermarkActualText when the student leaves a box empty.
    public static class WaterMarkTextHelper
    {
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.RegisterAttached("WatermarkText", typeof(string), typeof(WaterMarkTextHelper),
                new PropertyMetadata(null, OnWatermarkTextChanged));

        private static readonly DependencyProperty AdornerProperty =
            DependencyProperty.RegisterAttached("WatermarkAdorner", typeof(WatermarkAdorner), typeof(WaterMarkTextHelper),
                new PropertyMetadata(null));

        public static void SetWatermarkText(TextBox textBox, string value)
        {
            textBox.SetValue(WatermarkTextProperty, value);
        }

        // The watermark text itself (what an empty box stands for), "" when none is set.
        public static string GetWatermarkActualText(TextBox textBox)
        {
            return (string)textBox.GetValue(WatermarkTextProperty) ?? "";
        }

        private static void OnWatermarkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBox textBox = d as TextBox;
            if (textBox == null)
                return;
            WatermarkAdorner adorner = (WatermarkAdorner)textBox.GetValue(AdornerProperty);
            if (adorner != null)
            {
                adorner.InvalidateVisual();
                return;
            }
            textBox.SetValue(AdornerProperty, new WatermarkAdorner(textBox));
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly TextBox textBox;
            private bool added;

            public WatermarkAdorner(TextBox textBox) : base(textBox)
            {
                this.textBox = textBox;
                IsHitTestVisible = false;
                textBox.TextChanged += (s, e) => InvalidateVisual();
                textBox.Loaded += (s, e) => AddToLayer();
                AddToLayer();
            }

            private void AddToLayer()
            {
                if (added)
                    return;
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(textBox);
                if (layer == null)
                    return;     // not in a window yet: added on Loaded
                layer.Add(this);
                added = true;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                string watermark = GetWatermarkActualText(textBox);
                if (!string.IsNullOrEmpty(textBox.Text) || watermark.Length == 0)
                    return;
                FormattedText text = new FormattedText(watermark, CultureInfo.CurrentCulture, textBox.FlowDirection,
                    new Typeface(textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontStretch),
                    textBox.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                double x = textBox.BorderThickness.Left + textBox.Padding.Left + 2;
                double y = (textBox.ActualHeight - text.Height) / 2;
                drawingContext.DrawText(text, new Point(x, y < 0 ? 0 : y));
            }
        }
    }
}
