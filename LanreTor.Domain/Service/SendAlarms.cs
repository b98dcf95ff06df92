/*
 * Emails alarm and fault notifications for one piece of equipment to the contacts linked to its
 * installation. The activated alarms and fault records are first narrowed to this equipment. Each
 * contact's installation settings decide whether it gets alarm mail, fault mail, or both.
 * Repository records are marked as sent only for mails that went out.
 */
using System.Collections.Generic;
using System.Linq;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Comtrade;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using WelreNix.Util.Properties;

namespace LanreTor.Domain.Service
{
    internal class SendAlarms
    {
        private readonly IAlarmRepository alarmRepository;
        private readonly IComtradeRepository comtradeRepository;
        
        public SendAlarms(IAlarmRepository alarmRepository, IComtradeRepository comtradeRepository)
        {
            this.alarmRepository = alarmRepository;
            this.comtradeRepository = comtradeRepository;
        }

        /// <summary>
        /// A contact id with no matching entry in contactList is skipped silently.
        /// </summary>
        public void SendAlarmsToEmail(Model.Equipment.Equipment equipment, EquipmentPoolManagerConfig equipmentPoolManagerConfig, List<Model.Alarm> alarmActivatedList,
            List<Model.Comtrade.Comtrade> comtradeHasFault, List<Contact> contactList, 
            List<ContactInstallation> contactInstallationList)
        {
            var alarms = alarmActivatedList.Where(alarm => alarm.EquipmentId == equipment.Id).ToList();
            var comtrades = comtradeHasFault.Where(comtrade => comtrade.EquipmentId == equipment.Id).ToList();
            var subject = Resources.Alarms + " - " + equipment.Name + ", " + equipment.Location;
            var contactInstallations = contactInstallationList.Where(o => o.InstallationId == equipment.InstallationId).ToList();
            foreach (var contactInstallation in contactInstallations)
            {
                // Alarm mail is skipped entirely when the equipment has no activated alarms.
                if (contactInstallation.MailEquipmentAlarm && alarms.Count>0)
                {
                    var contact = contactList.FirstOrDefault(o => o.Id == contactInstallation.ContactId);
                    bool mailSent = contact != null && Mail.SendEmailAlarm(equipment, subject, contact.Email, alarms);
                    if(contact != null && mailSent)
                    {
                        // Runs once for each contact whose mail succeeds, passing the same alarm
                        // list each time.
                        alarmRepository.MarkAsSent(alarms);
                    }
                }
            }

            // A fault record is marked as sent when at least one contact received mail for it.
            // Records for which every send failed stay unmarked.
            var notifiedComtrades = new List<Model.Comtrade.Comtrade>();
            foreach (var comtrade in comtrades)
            {
                var sendNotification = false;
                foreach (var contactInstallation in contactInstallations)
                {
                    if (contactInstallation.SendFault && comtrades.Count>0)
                    {
                        var subjectComtrade = string.Format(Resources.Fault_location_found, equipment.Name) + ", " + equipment.Location;
                        
                        // The local record path comes from the configured directory, and whether
                        // the file is attached depends on the contact's AttachComtrade setting.
                        var localComtradeFilePath = Comtrade.GetLocalComtradeRecordPath(equipment, comtrade,
                            equipmentPoolManagerConfig.ComtradeDirectory);
                            
                        var contact = contactList.FirstOrDefault(o => o.Id == contactInstallation.ContactId);
                        if (contact != null && Mail.SendEmail(equipment, localComtradeFilePath, subjectComtrade,
                            contactInstallation.AttachComtrade, contact.Email))
                        {
                            sendNotification = true;
                        }
                    }
                }

                if (sendNotification)
                {
                    notifiedComtrades.Add(comtrade);
                }
            }
            // Called even when the list is empty.
            comtradeRepository.MarkComtradeWithFaultAsSent(notifiedComtrades);
        }
    }
}
