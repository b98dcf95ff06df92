/*
 * Picks a style for Comtrade records by where their data lives. Records without local data get
 * NotLocalStyle. Local records with fault locations get LocalWithFaultLocation. Everything else,
 * including non-Comtrade items, gets LocalStyle.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanreTor.Domain.Model.Comtrade;

namespace LanreTor.Styles
{
    public class RecordStyleSelector : StyleSelector
    {
        public Style NotLocalStyle { get; set; }
        public Style LocalStyle { get; set; }

        public Style LocalWithFaultLocation { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {

            if (item is Comtrade comtrade && !comtrade.LocalData)
            {
                return NotLocalStyle;
            }

            // A null or empty fault-location list falls through to LocalStyle.
            if (item is Comtrade localComtrade && localComtrade.LocationFaultLineList != null && localComtrade.LocationFaultLineList.Any())
            {
                return LocalWithFaultLocation;
            }

            return LocalStyle;
        }
    }
}
