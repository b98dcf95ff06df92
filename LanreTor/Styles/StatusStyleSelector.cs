/*
 * Chooses an equipment status style from its status flag, then its communication state, then its
 * alarm list, checked in that order.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanreTor.Domain.Model.Equipment;

namespace LanreTor.Styles
{
    public class StatusStyleSelector : StyleSelector
    {
        public Style AlarmStyle { get; set; }
        public Style OkStyle { get; set; }
        public Style NoCommStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is Equipment equipment)
            {
                // Unflagged equipment defers to the base selector's default.
                if (!equipment.FlagStatus)
                {
                    return base.SelectStyle(item, container);
                }

                if (equipment.Communication)
                {
                    // Any active alarm of a type other than 12 gives AlarmStyle. With none, an
                    // inactive type 12 alarm still yields AlarmStyle.
                    if (!equipment.AlarmList.Any(alarm => alarm.Type != 12 && alarm.State))
                    {
                        return equipment.AlarmList.Any(alarm => alarm.Type == 12 && !alarm.State)
                            ? AlarmStyle
                            : OkStyle;
                    }

                    return AlarmStyle;
                }
            }

            // Reached for non-Equipment items and for equipment without communication.
            return NoCommStyle;
        }
    }

}
