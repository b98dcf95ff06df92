/*
 * STAND-IN: a small replacement for the pie chart of the outside WPF library AmCharts.Windows,
 * which no package registry serves. Written from the main program's records report
 * (reportview.xaml and its code-behind): SlicesSource holds the items, TitleMemberPath and
 * ValueMemberPath name the item properties that give a slice its title and value. It draws one
 * slice per item with a positive value, sized by its share of the total, and beside the pie a
 * legend of each item's colour, title and value.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AmCharts.Windows
{
    /// <summary>
    /// Redraws when any of its three properties changes, and on every change event from a source
    /// that raises them, unhooking the old source and hooking the new one. Each render reads every
    /// item's title and value by reflection through the named public properties, using the item
    /// itself when a path is null. It draws positive slices clockwise from twelve o'clock, in a pie
    /// whose radius fits both the height and half the width. Legend rows for every item stack 20
    /// pixels apart to the right, cycling through eight colours.
    /// </summary>
    public class PieChart : FrameworkElement
    {
        public static readonly DependencyProperty SlicesSourceProperty = DependencyProperty.Register(
            "SlicesSource", typeof(IEnumerable), typeof(PieChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnSlicesSourceChanged));

        public static readonly DependencyProperty TitleMemberPathProperty = DependencyProperty.Register(
            "TitleMemberPath", typeof(string), typeof(PieChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            "ValueMemberPath", typeof(string), typeof(PieChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.IndianRed, Brushes.SeaGreen, Brushes.Goldenrod, Brushes.MediumPurple,
            Brushes.DarkOrange, Brushes.Teal, Brushes.SlateGray
        };

        public IEnumerable SlicesSource
        {
            get { return (IEnumerable)GetValue(SlicesSourceProperty); }
            set { SetValue(SlicesSourceProperty, value); }
        }

        public string TitleMemberPath
        {
            get { return (string)GetValue(TitleMemberPathProperty); }
            set { SetValue(TitleMemberPathProperty, value); }
        }

        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        /// <summary>
        /// A source that reports its changes is redrawn on each of them.
        /// </summary>
        private static void OnSlicesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (PieChart)d;
            if (e.OldValue is INotifyCollectionChanged oldSource)
            {
                oldSource.CollectionChanged -= chart.OnSlicesChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newSource)
            {
                newSource.CollectionChanged += chart.OnSlicesChanged;
            }
        }

        private void OnSlicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        private static object ReadMember(object item, string memberPath)
        {
            return memberPath == null ? item : item.GetType().GetProperty(memberPath)?.GetValue(item, null);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (SlicesSource == null)
            {
                return;
            }

            var slices = SlicesSource.Cast<object>()
                .Select(item => new
                {
                    Title = Convert.ToString(ReadMember(item, TitleMemberPath), CultureInfo.CurrentCulture),
                    Value = Convert.ToDouble(ReadMember(item, ValueMemberPath) ?? 0.0, CultureInfo.CurrentCulture)
                })
                .ToList();
            double total = slices.Where(slice => slice.Value > 0).Sum(slice => slice.Value);
            double radius = Math.Min(ActualHeight, ActualWidth / 2) / 2 - 4;
            var center = new Point(radius + 4, radius + 4);
            var pen = new Pen(Brushes.White, 1);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            double angle = -Math.PI / 2;

            for (int i = 0; i < slices.Count; i++)
            {
                var brush = Palette[i % Palette.Length];
                if (radius > 0 && total > 0 && slices[i].Value > 0)
                {
                    double sweep = 2 * Math.PI * slices[i].Value / total;
                    if (sweep >= 2 * Math.PI - 1e-9)
                    {
                        drawingContext.DrawEllipse(brush, pen, center, radius, radius);
                    }
                    else
                    {
                        var geometry = new StreamGeometry();
                        using (var context = geometry.Open())
                        {
                            context.BeginFigure(center, true, true);
                            context.LineTo(new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)), true, false);
                            context.ArcTo(new Point(center.X + radius * Math.Cos(angle + sweep), center.Y + radius * Math.Sin(angle + sweep)),
                                new Size(radius, radius), 0, sweep > Math.PI, SweepDirection.Clockwise, true, false);
                        }

                        geometry.Freeze();
                        drawingContext.DrawGeometry(brush, pen, geometry);
                    }

                    angle += sweep;
                }

                // The legend: a square of the slice's colour, then its title and value.
                double top = 4 + i * 20;
                double left = 2 * radius + 24;
                drawingContext.DrawRectangle(brush, null, new Rect(left, top + 2, 12, 12));
                var text = new FormattedText($"{slices[i].Title}: {slices[i].Value}", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 12, Brushes.Black, pixelsPerDip);
                drawingContext.DrawText(text, new Point(left + 18, top));
            }
        }
    }
}
