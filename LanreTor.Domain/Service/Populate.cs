/*
 * Static helpers that load lookup data. Four of them log a debug message and return whatever their
 * repository gives back. The fifth prepares equipment for download: it copies the pool limits and
 * the mail settings onto each item, then collects that item's Download object. Nothing is kept
 * between calls except the shared logger.
 */
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace LanreTor.Domain.Service
{
    public class Populate
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static DataTable PopulateDataTableEquipment(IEquipmentRepository equipmentRepository)
        {
            Logger.Debug("Populating RPV list.");
            return equipmentRepository.GetDataTableEquipmentAndInstallation();
        }

        /// <summary>
        /// Changes every equipment in the list: WebServiceLimit is copied to Limit, SqlLimit to
        /// RowsLimit, and all of them share the same mailConfig instance. Each Download is read
        /// only after those settings are applied. The result holds one Download per equipment, in
        /// list order, and an empty input gives an empty list.
        /// </summary>
        public static List<Download> PopulateDownloadList(List<Model.Equipment.Equipment> equipmentList,
            EquipmentPoolManagerConfig equipmentPoolManagerConfig, MailConfig mailConfig,
            int comtradeTime)
        {
            var downloadList = new List<Download>();

            foreach (var equipment in equipmentList.ToList())
            {
                equipment.Limit = equipmentPoolManagerConfig.WebServiceLimit;
                equipment.RowsLimit = equipmentPoolManagerConfig.SqlLimit;
                equipment.MailConfig = mailConfig;
                downloadList.Add(equipment.Download);
            }
            return downloadList;
        }

        public static List<Contact> PopulateContacts(IContactRepository contactRepository)
        {
            Logger.Debug("Populating Contacts list.");
            return contactRepository.GetList();
        }

        public static List<Installation> PopulateInstallation(IInstallationRepository installationRepository)
        {
            Logger.Debug("Populating Substations list.");
            return installationRepository.GetList();
        }

        public static List<ContactInstallation> PopulateContactInstallation(IContactInstallationRepository contactInstallationRepository)
        {
            Logger.Debug("Populating Contact Installation list.");
            return contactInstallationRepository.GetList();
        }
    }
}
