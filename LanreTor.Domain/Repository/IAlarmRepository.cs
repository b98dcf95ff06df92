using System.Collections.Generic;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;

namespace LanreTor.Domain.Repository
{
    public interface IAlarmRepository : IRepository<Alarm>
    {
        List<Alarm> GetListToSendEmail();

        /// <summary>
        /// Used at Alarms Page
        /// </summary>
        List<Alarm> GetHistory();

        /// <summary>
        /// Remove alarmes to equipament
        /// </summary>
        void ClearOldAlarms(Equipment equipment);

        bool Disable(Alarm alarm);

        Alarm HasAlarmOn(Alarm alarm);

        List<Alarm> GetOn();

        void MarkAsSent(List<Alarm> alarmList);
    }
}
