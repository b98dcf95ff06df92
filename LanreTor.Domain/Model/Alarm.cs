/*
 * One alarm of a fault recorder: Type is its code, an AlarmNames value, and State tells whether it is
 * on. The repository fills the dates, the mail flag, the name (ArrayNames[Type]) and the equipment.
 * The XNode constructor reads one warning of the device status; ReadXml has renamed the device's
 * numbered elements <0>..<20> to <a0>..<a20>, so the code is the number after the "a" and the alarm
 * is on when the element's text is 1.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using LanreTor.Domain.Enum;
using LanreTor.Useful.Enum;
using WelreNix.Util;

namespace LanreTor.Domain.Model
{
    public class Alarm
    {
        /// <summary>
        /// The translated texts of the AlarmNames codes, in code order, so a code indexes its text.
        /// </summary>
        private static readonly string[] Names = System.Enum.GetValues(typeof(AlarmNames)).Cast<AlarmNames>()
            .Select(alarmName => Constants.DescriptionAlarms[alarmName.GetStringValue()]).ToArray();

        public int Id { get; set; }
        public int Type { get; set; }
        public int EquipmentId { get; set; }
        public bool State { get; set; }
        public bool SentEmail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string NameAlarm { get; set; }
        public Equipment.Equipment Equipment { get; set; }
        public string[] ArrayNames => Names;

        public Alarm()
        {
        }

        public Alarm(XNode node)
        {
            var element = (XElement)node;
            Type = int.Parse(element.Name.LocalName.Substring(1));
            State = element.Value.Trim() == "1";
        }
    }
}
