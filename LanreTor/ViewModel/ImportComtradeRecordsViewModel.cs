/*
 * Imports COMTRADE record files into a device's records. Each chosen file is one record named by its
 * file name (the COMTRADE name: date, time, offset, station, device, company, duration, type); its
 * trigger is read from that name as the device poll does, and its type from the name's eighth field,
 * fault when there is none. A record the database already holds for the device is skipped; the
 * others are copied into the device's record folder (an RPV311 record is its .zic file, a DR60
 * record the folder of the files sharing its name) and stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using NLog;
using LanreTor.Domain.Enum;
using LanreTor.Domain.Model;
using LanreTor.Domain.Model.Equipment;
using LanreTor.Domain.Repository;
using LanreTor.Useful.Enum;
using WelreNix.Util;
using WelreNix.Util.Properties;
using Services;

namespace LanreTor.ViewModel
{
    public class ImportComtradeRecordsViewModel : ControlViewModelBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IComtradeRepository comtradeRepository;
        private readonly EquipmentPoolManagerConfig equipmentPoolManagerConfig;
        private Equipment selectedDevice;

        public ImportComtradeRecordsViewModel(IEquipmentRepository equipmentRepository, IComtradeRepository comtradeRepository,
            EquipmentPoolManagerConfig equipmentPoolManagerConfig, Equipment equipment)
        {
            this.comtradeRepository = comtradeRepository;
            this.equipmentPoolManagerConfig = equipmentPoolManagerConfig;
            Devices = equipmentRepository.GetList();
            // The combo box selects by reference, so the starting device is taken from its list.
            selectedDevice = equipment == null ? null : Devices.FirstOrDefault(o => o.Id == equipment.Id) ?? equipment;
            SelectedFiles = new ObservableCollection<SelectedFile>();
        }

        public string Title => Resources.Import_COMTRADE_Records;

        public string SelectFilesLabel => Resources.Select_Files;

        public string ClearListLabel => Resources.Clear_List;

        public string ImportLabel => Resources.Import;

        public string SelectedFilesLabel => Resources.Selected_Files;

        public List<Equipment> Devices { get; }

        public Equipment SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        public ObservableCollection<SelectedFile> SelectedFiles { get; }

        /// <summary>
        /// True once a record has been imported; the owner reads it after the window closes.
        /// </summary>
        public bool HasImportedFile { get; private set; }

        /// <summary>
        /// Adds the chosen file to the list, unless it is listed already or nothing was chosen.
        /// </summary>
        public void SelectFiles()
        {
            var fileName = GetService<IMessageBoxService>().OpenFileDialog(".zic", "COMTRADE (*.zic;*.cfg)|*.zic;*.cfg");
            if (fileName != string.Empty && SelectedFiles.All(o => o.FilePath != fileName))
            {
                SelectedFiles.Add(new SelectedFile { FilePath = fileName, FileName = Path.GetFileName(fileName) });
            }
        }

        public void RemoveFile(string filePath)
        {
            SelectedFiles.Remove(SelectedFiles.FirstOrDefault(o => o.FilePath == filePath));
        }

        public void ClearList()
        {
            SelectedFiles.Clear();
        }

        public void ImportRecords()
        {
            if (SelectedDevice == null || SelectedFiles.Count == 0)
            {
                return;
            }

            var allImported = true;
            foreach (var selectedFile in SelectedFiles)
            {
                try
                {
                    var record = CreateRecord(Path.GetFileNameWithoutExtension(selectedFile.FilePath));
                    if (comtradeRepository.Exists(record, SelectedDevice.Id))
                    {
                        Logger.Info($"Import: the record '{record.Name}' of '{SelectedDevice.Name}' is already stored.");
                        continue;
                    }

                    CopyRecord(selectedFile.FilePath, Domain.Service.Comtrade.GetLocalComtradeRecordPath(SelectedDevice, record, equipmentPoolManagerConfig.ComtradeDirectory));
                    comtradeRepository.Create(record, SelectedDevice.Id);
                    if (record.Id == 0)
                    {
                        Logger.Error($"Import: the record '{record.Name}' was not stored, the device ID '{SelectedDevice.Id}' was not found.");
                        allImported = false;
                        continue;
                    }

                    HasImportedFile = true;
                }
                catch (Exception ex)
                {
                    Logger.ErrorException($"Import: unable to import '{selectedFile.FilePath}'.", ex);
                    allImported = false;
                }
            }

            if (allImported)
            {
                GetService<IMessageBoxService>().ShowInfoMessage(Resources.The_selected_files_were_successfully_imported);
            }
            else
            {
                GetService<IMessageBoxService>().ShowErrorMessage(Resources.Unable_to_import_all_selected_files_Please_check_the_logs);
            }
        }

        private Domain.Model.Comtrade.Comtrade CreateRecord(string name)
        {
            var triggerUtc = Utility.GetComtradeTrigger(name);
            var fields = name.Split(',');
            var typeName = fields.Length > 7 ? fields[7].ToLowerInvariant() : string.Empty;
            DateTime.TryParse(triggerUtc, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime trigger);
            return new Domain.Model.Comtrade.Comtrade
            {
                Name = name,
                Trigger = trigger,
                TriggerUtc = triggerUtc,
                Type = System.Enum.GetValues(typeof(AvailableTypes)).Cast<AvailableTypes>().FirstOrDefault(type => type.GetStringValue() == typeName),
                Reason = string.Empty,
                Duration = string.Empty,
                Terminal = string.Empty,
                EquipmentId = SelectedDevice.Id,
                Equipment = SelectedDevice,
                LocalData = true
            };
        }

        private void CopyRecord(string filePath, string localPath)
        {
            if (SelectedDevice.DeviceModel == "DR60")
            {
                Directory.CreateDirectory(localPath);
                foreach (var file in Directory.GetFiles(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".*"))
                {
                    File.Copy(file, Path.Combine(localPath, Path.GetFileName(file)), true);
                }

                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(localPath));
            File.Copy(filePath, localPath, true);
        }
    }
}
