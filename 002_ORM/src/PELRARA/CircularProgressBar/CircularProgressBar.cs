using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace PELRARA.CircularProgressBar
{
    // A ring with an arc for Value (0-100 fills 0-360 degrees), the value in the middle and the
    // Tag (e.g. "in 120") under it. Value is bound to the DataContext's Value (a MainViewModel).
    public class CircularProgressBar : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public CircularProgressBar()
        {
            Width = 100;
            Height = 100;
            Foreground = Brushes.SteelBlue;
            SetBinding(ValueProperty, new Binding("Value"));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TagProperty)
                InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= 0)
                return;
            double thickness = Math.Max(2, size / 10);
            double radius = (size - thickness) / 2;
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);

            dc.DrawEllipse(null, new Pen(Brushes.LightGray, thickness), center, radius, radius);

            double fraction = Math.Max(0, Math.Min(100, Value)) / 100;
            Pen arcPen = new Pen(Foreground, thickness);
            if (fraction >= 1)
            {
                dc.DrawEllipse(null, arcPen, center, radius, radius);
            }
            else if (fraction > 0)
            {
                double angle = fraction * 2 * Math.PI;  // clockwise from the top
                Point start = new Point(center.X, center.Y - radius);
                Point end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));
                StreamGeometry arc = new StreamGeometry();
                using (StreamGeometryContext ctx = arc.Open())
                {
                    ctx.BeginFigure(start, false, false);
                    ctx.ArcTo(end, new Size(radius, radius), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
                }
                arc.Freeze();
                dc.DrawGeometry(null, arcPen, arc);
            }

            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch);
            FormattedText number = new FormattedText(Math.Round(Value).ToString(CultureInfo.CurrentCulture),
                CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size / 4, Foreground, dip);
            string caption = Tag as string;
            FormattedText tag = string.IsNullOrEmpty(caption) ? null
                : new FormattedText(caption, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily, FontStyle, FontWeights.Normal, FontStretch), size / 9, Brushes.Gray, dip);
            double totalHeight = number.Height + (tag != null ? tag.Height : 0);
            double top = center.Y - totalHeight / 2;
            dc.DrawText(number, new Point(center.X - number.Width / 2, top));
            if (tag != null)
                dc.DrawText(tag, new Point(center.X - tag.Width / 2, top + number.Height));
        }
    }
}
