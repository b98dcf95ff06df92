/*
 * Sends notification emails for a piece of equipment using its mail configuration: one for a
 * Comtrade record, optionally with the file attached, and one listing active alarms. Both build a
 * plain-text body, pass MailConfig.Enabled to MailSender.Send and return its result.
 */
using System.Collections.Generic;
using System.Linq;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Useful.Sender;
using WelreNix.Util.Properties;

namespace LanreTor.Domain.Service
{
	public class Mail
	{
		public static bool SendEmail(Model.Equipment.Equipment equipment, string comtradePath, string subject, bool attachFile, string receiver)
		{
			var body = "RPV: " + equipment.Name + "\n";

			// With attachFile false, the path still appears in the body but no attachment path is
			// passed.
			var path = attachFile ? comtradePath : null;

			var mailSender = new MailSender
			{
				Email = equipment.MailConfig.Sender,
				User = equipment.MailConfig.AuthUser,
				Password = equipment.MailConfig.AuthPass,
				ServerAddress = equipment.MailConfig.SmtpServer,
				Port = equipment.MailConfig.SmtpPort,
				Ssl = equipment.MailConfig.Ssl
			};

			body += Resources.Comtrade + ": " + comtradePath + "\n\n";
			body += Resources.Sent_by_Reason_DR_Manager;
			
			return mailSender.Send(receiver, subject, body, equipment.MailConfig.Enabled,path);
		}

        public static bool SendEmailAlarm(Model.Equipment.Equipment equipment, string subject, string receiver, List<Model.Alarm> alarmList)
        {
            var body = "RPV " +  equipment.Name + " - " + Resources.Active_Alarms + ": \n \n";

            var mailSender = new MailSender
            {
                Email = equipment.MailConfig.Sender,
                User = equipment.MailConfig.AuthUser,
                Password = equipment.MailConfig.AuthPass,
                ServerAddress = equipment.MailConfig.SmtpServer,
                Port = equipment.MailConfig.SmtpPort,
                Ssl = equipment.MailConfig.Ssl
            };

            // Each alarm name goes on its own line after the header, so an empty list leaves only
            // the header and footer.
            body = alarmList.Aggregate(body, (current, alarm) => current + alarm.NameAlarm + "\n");
            body += "\n" + Resources.Sent_by_Reason_DR_Manager;

            return mailSender.Send(receiver, subject, body, equipment.MailConfig.Enabled, null);
        }
    }
}
