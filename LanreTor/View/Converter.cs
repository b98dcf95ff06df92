/*
 * Two WPF value converters for list and visibility bindings. IndexConverter turns a ListBoxItem
 * container into a one-based "#n: " prefix, or an empty string for a null value or a list with
 * fewer than two items. VisibilityConverter maps a nullable bool onto the three Visibility states
 * in both directions, so null survives a round trip as Hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LanreTor.View
{
    public class IndexConverter : IValueConverter
    {
        /// <summary>
        /// The bound value must be the item container itself, since it is cast to ListBoxItem and
        /// then used to find its owning ListBox.
        /// </summary>
        public object Convert(object value, Type TargetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var listViewItem = (ListBoxItem)value;
            var listBox = ItemsControl.ItemsControlFromItemContainer(listViewItem) as ListBox;
            // A single-item list gets no number, so a lone entry shows without a "#1: " prefix.
            if (listBox.Items.Count < 2)
            {
                return string.Empty;
            }

            // IndexFromContainer is zero-based, so the container at index 2 yields "#3: ".
            var index = listBox.ItemContainerGenerator.IndexFromContainer(listViewItem);
            return string.Format("#{0}: ", index + 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This starting value is overwritten on every path below.
            var visibility = Visibility.Collapsed;
            bool? visible = (bool?)value;
            if (visible.HasValue)
            {
                if (visible.Value)
                {
                    visibility = Visibility.Visible;
                }
                else
                {
                    visibility = Visibility.Collapsed;
                }
            }
            else
            {
                visibility = Visibility.Hidden;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any Visibility value that matches none of the three cases comes back as false.
            bool? visible = false;
            switch ((Visibility)value)
            {
                case Visibility.Collapsed:
                    visible = false;
                    break;

                case Visibility.Hidden:
                    visible = null;
                    break;

                case Visibility.Visible:
                    visible = true;
                    break;
            }

            return visible;
        }
    }
}
