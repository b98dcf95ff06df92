/*
 * Picks a row style for a Download item: DownloadingStyle while it is downloading, ApDisableStyle
 * when its equipment has auto-polling disabled, otherwise no style.
 */
using System.Windows;
using System.Windows.Controls;
using LanreTor.Domain;

namespace LanreTor.Styles
{
    public class DownloadingStyleSelector : StyleSelector
    {
        public Style DownloadingStyle { get; set; }
        public Style ApDisableStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is Download download)
            {
                // Checked first, so an active download keeps DownloadingStyle even when
                // auto-polling is off.
                if (download.Downloading)
                {
                    return DownloadingStyle;
                }

                if (!download.Equipment.AutoPollingEnabled)
                {
                    return ApDisableStyle;
                }
            }

            return null;
        }
    }
}
